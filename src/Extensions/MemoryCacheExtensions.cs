/*
 * Wraps IMemoryCache.GetOrCreateAsync so callers can pass a null cache and get a clearer failure
 * from a disposed one.
 */
using System.Text.Json;
using Microsoft.Extensions.Caching.Memory;

namespace Dallatix.Commons.HttpUtilities.Extensions;

public static class MemoryCacheExtensions
{
    /// <summary>
    /// Gets or creates a cache entry with the specified key, or
    /// calls the factory when the MemoryCache instance is disposed
    /// </summary>
    public static Task<T> GetOrCreateOrUncachedAsync<T>(
        this IMemoryCache? cache,
        object key,
        Func<ICacheEntry, Task<T>> factory)
    {
        // The factory is checked eagerly, so a null factory throws at the call and not from the
        // awaited task.
        if (factory == null)
        {
            throw new ArgumentNullException(nameof(factory));
        }

        return GetOrCreateOrUncachedInternalAsync();

        async Task<T> GetOrCreateOrUncachedInternalAsync()
        {
            try
            {
                if (cache != null)
                {
                    return await cache.GetOrCreateAsync(key, factory)
                        .ConfigureAwait(false);
                }
                else
                {
                    // With no cache, the factory runs on every call and receives a null entry, so
                    // any use of that entry inside the factory would throw.
                    return await factory(null!)
                        .ConfigureAwait(false);
                }
            }
            catch (ObjectDisposedException e)
            {
                // An ObjectDisposedException from the cache or the factory is rethrown as an
                // InvalidOperationException that wraps the original.
                throw new InvalidOperationException(
                    "The MemoryCache instance is disposed. Did you forget to call IServiceCollection.AddMemoryCache() in your startup?",
                    e);
            }
        }
    }
}
