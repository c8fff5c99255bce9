/*
 * Tests the AddHttpClient registration overloads end to end. Each test builds a service provider,
 * resolves the typed client, sends a request to the echo server and reads what arrived. The checks
 * cover the base URL and base path, the key headers for each EClientOptions value, a client
 * version header, and validation of settings when the client is first resolved. They also cover
 * the retry policy, whose tries are counted through the server's X-Hits header.
 */
using System.Diagnostics;
using System.Net;
using System.Reflection;
using Dallatix.Commons.HttpUtilities.Client;
using Dallatix.Commons.HttpUtilities.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Polly;

namespace Dallatix.Commons.HttpUtilities.Tests;

[Collection(nameof(EchoServerFixture))]
public class ServiceCollectionExtensionsTests(EchoServerFixture server)
{
    /// <summary>
    /// A fresh provider on each call, so every test gets its own registration.
    /// </summary>
    private static ITestClient Resolve(IServiceCollection services) =>
        services.BuildServiceProvider().GetRequiredService<ITestClient>();

    private static IConfiguration Configuration(string baseUrl, string? key) => new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["BaseUrl"] = baseUrl, ["Key"] = key })
        .Build();

    /// <summary>
    /// A null retryPolicy keeps the library's default policy, which the retry tests below rely on.
    /// </summary>
    private ITestClient ResolveFromDelegate(
        EClientOptions options,
        string basePath = "",
        IAsyncPolicy<HttpResponseMessage>? retryPolicy = null) =>
        Resolve(new ServiceCollection().AddHttpClient<ITestClient, TestClient, TestSettings>(
            settings =>
            {
                // basePath is appended to the fixture's URL. Passing "/v2/" shows that a path
                // already in the base URL replaces the /api prefix that AzureFunction otherwise
                // adds.
                settings.BaseUrl = server.BaseUrl + basePath;
                settings.Key = "secret";
            },
            options,
            retryPolicy));

    [Fact]
    public async Task AddHttpClient_FromDelegate_SendsToTheBaseUrl()
    {
        using var result = await ResolveFromDelegate(EClientOptions.None).HttpClient.GetReadAsJsonAsync<Echo>("orders");

        Assert.Equal("/orders", result.Content!.Path);
        // With EClientOptions.None no key header is sent, even though Key is set.
        Assert.False(result.Content.Headers.ContainsKey("x-functions-key"));
    }

    [Fact]
    public async Task AddHttpClient_FromConfiguration_BindsTheSettings()
    {
        var client = Resolve(new ServiceCollection().AddHttpClient<ITestClient, TestClient, TestSettings>(
            Configuration(server.BaseUrl, "secret"), EClientOptions.AzureFunction));

        using var result = await client.HttpClient.GetReadAsJsonAsync<Echo>("orders");

        // AzureFunction places requests under /api and sends the key in x-functions-key.
        Assert.Equal("/api/orders", result.Content!.Path);
        Assert.Equal("secret", result.Content.Headers["x-functions-key"]);
    }

    [Fact]
    public async Task AddHttpClient_Named_RegistersTheTypedClient_WithItsOwnSettings()
    {
        // TestClient serves as both service and implementation in the second registration, so both
        // named clients resolve on their own. Each keeps its own base URL, and the trailing slash
        // makes the relative path "1" append to it.
        var provider = new ServiceCollection()
            .AddHttpClient<ITestClient, TestClient, TestSettings>(
                "orders", Configuration(server.BaseUrl + "/orders/", null), EClientOptions.None)
            .AddHttpClient<TestClient, TestClient, TestSettings>(
                "invoices", Configuration(server.BaseUrl + "/invoices/", null), EClientOptions.None)
            .BuildServiceProvider();

        using var orders = await provider.GetRequiredService<ITestClient>().HttpClient.GetReadAsJsonAsync<Echo>("1");
        using var invoices = await provider.GetRequiredService<TestClient>().HttpClient.GetReadAsJsonAsync<Echo>("1");

        Assert.Equal("/orders/1", orders.Content!.Path);
        Assert.Equal("/invoices/1", invoices.Content!.Path);
    }

    [Fact]
    public void AddHttpClient_Named_RefusesABlankName()
    {
        var error = Assert.Throws<ArgumentException>(() => new ServiceCollection()
            .AddHttpClient<ITestClient, TestClient, TestSettings>(" ", Configuration("http://localhost", null), EClientOptions.None));

        // A blank name such as a single space is refused when the client is registered, and the
        // message mentions the name.
        Assert.Contains("name", error.Message);
    }

    [Theory]
    [InlineData(EClientOptions.AzureFunction, "", "/api/orders", "x-functions-key", "secret")]
    [InlineData(EClientOptions.AzureFunction, "/v2/", "/v2/orders", "x-functions-key", "secret")]
    [InlineData(EClientOptions.BearerAuthorizationHeader, "", "/orders", "Authorization", "Bearer secret")]
    [InlineData(EClientOptions.AnonymousAzureFunction, "", "/api/orders", "x-functions-key", null)]
    public async Task ClientOptions_ShapeWhatReachesTheBackEnd(
        EClientOptions options, string basePath, string expectedPath, string keyHeader, string? expectedKey)
    {
        using var result = await ResolveFromDelegate(options, basePath).HttpClient.GetReadAsJsonAsync<Echo>("orders");

        var version = typeof(TestClient).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()!.Version;
        Assert.Equal(expectedPath, result.Content!.Path);
        // AnonymousAzureFunction still uses /api but sends no key, so GetValueOrDefault returns
        // null. BearerAuthorizationHeader sends "Bearer " plus the key and no prefix.
        Assert.Equal(expectedKey, result.Content.Headers.GetValueOrDefault(keyHeader));
        // X-Client-Version must equal the file version of the assembly that TestClient belongs to.
        Assert.Equal(version, result.Content.Headers["X-Client-Version"]);
    }

    /// <summary>
    /// An empty key fails for AzureFunction and BearerAuthorizationHeader. When both the base URL
    /// and the key are empty, one message names both.
    /// </summary>
    [Theory]
    [InlineData("", "secret", EClientOptions.None, "The base URL for")]
    [InlineData("http://localhost", "", EClientOptions.AzureFunction, "The key for")]
    [InlineData("http://localhost", "", EClientOptions.BearerAuthorizationHeader, "The key for")]
    [InlineData("", "", EClientOptions.BearerAuthorizationHeader, "The base URL and key for")]
    public void MissingSettings_FailWhenTheClientIsFirstResolved(
        string baseUrl, string key, EClientOptions options, string expectedMessage)
    {
        var provider = new ServiceCollection().AddHttpClient<ITestClient, TestClient, TestSettings>(
            settings =>
            {
                settings.BaseUrl = baseUrl;
                settings.Key = key;
            },
            options).BuildServiceProvider();

        // Registration itself succeeds; the settings are checked only when the client is first
        // resolved, so the exception comes from GetRequiredService.
        var error = Assert.Throws<ArgumentException>(() => provider.GetRequiredService<ITestClient>());

        Assert.StartsWith(expectedMessage, error.Message);
    }

    /// <summary>
    /// A 500 is retried to three requests in all, while a 404 is not retried. Supplying any policy,
    /// even a no-op one, replaces the default, so the 500 is sent only once.
    /// </summary>
    [Theory]
    [InlineData(500, false, "3")]
    [InlineData(404, false, "1")]
    [InlineData(500, true, "1")]
    public async Task RetryPolicy_RetriesOnlyTransientReplies_UnlessAPolicyIsGiven(
        int status, bool givePolicy, string expectedHits)
    {
        var client = ResolveFromDelegate(EClientOptions.None, retryPolicy: givePolicy ? Policy.NoOpAsync<HttpResponseMessage>() : null);

        // The path includes the status and the policy flag so each row has its own X-Hits counter,
        // because the server's counts are shared by every test using the fixture.
        using var result = await client.HttpClient.GetReadIgnoreContentAsync($"retry-{status}-{givePolicy}?status={status}");

        Assert.Equal((HttpStatusCode)status, result.StatusCode);
        Assert.Equal(expectedHits, result.Headers!.GetValues("X-Hits").Single());
    }

    [Fact]
    public async Task DefaultRetryPolicy_WaitsThreeSecondsBetweenTriesOn503()
    {
        var client = ResolveFromDelegate(EClientOptions.None);
        var stopwatch = Stopwatch.StartNew();

        using var result = await client.HttpClient.GetReadIgnoreContentAsync("retry-503?status=503");

        Assert.Equal("3", result.Headers!.GetValues("X-Hits").Single());
        // Three tries with two waits of three seconds between them take at least six seconds.
        Assert.True(stopwatch.Elapsed >= TimeSpan.FromSeconds(6), $"took {stopwatch.Elapsed}");
    }
}
