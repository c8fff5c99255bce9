/*
 * Tests GetOrCreateOrUncachedAsync with a live cache, a null cache and a disposed cache, using a
 * factory that counts its runs in the calls field.
 */
using Dallatix.Commons.HttpUtilities.Extensions;
using Microsoft.Extensions.Caching.Memory;

namespace Dallatix.Commons.HttpUtilities.Tests;

public class MemoryCacheExtensionsTests
{
    /// <summary>
    /// xUnit creates a new class instance for each test, so calls starts at 0 every time.
    /// </summary>
    private int calls;

    private Task<int> Factory(ICacheEntry entry) => Task.FromResult(++calls);

    [Fact]
    public async Task WithACache_TheFactoryRunsOncePerKey()
    {
        using var cache = new MemoryCache(new MemoryCacheOptions());

        Assert.Equal(1, await cache.GetOrCreateOrUncachedAsync("rates", Factory));
        Assert.Equal(1, await cache.GetOrCreateOrUncachedAsync("rates", Factory));
        // A second key misses the cache, so the factory runs again and returns 2.
        Assert.Equal(2, await cache.GetOrCreateOrUncachedAsync("fees", Factory));
    }

    [Fact]
    public async Task WithoutACache_TheFactoryRunsOnEveryCall()
    {
        IMemoryCache? cache = null;

        // A null cache is accepted and nothing is stored, so the count climbs from 1 to 2 for the
        // same key.
        Assert.Equal(1, await cache.GetOrCreateOrUncachedAsync("rates", Factory));
        Assert.Equal(2, await cache.GetOrCreateOrUncachedAsync("rates", Factory));
    }

    [Fact]
    public async Task WithADisposedCache_TheCallFails()
    {
        var cache = new MemoryCache(new MemoryCacheOptions());
        cache.Dispose();

        await Assert.ThrowsAsync<InvalidOperationException>(() => cache.GetOrCreateOrUncachedAsync("rates", Factory));
    }
}
