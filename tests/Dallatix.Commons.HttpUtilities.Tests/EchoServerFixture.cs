using Dallatix.Commons.HttpUtilities.Client;
using Microsoft.AspNetCore.Builder;

namespace Dallatix.Commons.HttpUtilities.Tests;

/// <summary>
/// Starts the stand-in back end, stubs/EchoServer, once on a free loopback port for all tests.
/// </summary>
public sealed class EchoServerFixture : IAsyncLifetime
{
    private WebApplication? app;

    public string BaseUrl { get; private set; } = string.Empty;

    public HttpClient CreateClient() => new() { BaseAddress = new Uri(BaseUrl) };

    public async Task InitializeAsync()
    {
        app = EchoServer.Program.Build(["--urls", "http://127.0.0.1:0"]);
        await app.StartAsync();
        BaseUrl = app.Urls.Single();
    }

    public async Task DisposeAsync() => await app!.DisposeAsync();
}

[CollectionDefinition(nameof(EchoServerFixture))]
public class EchoServerCollection : ICollectionFixture<EchoServerFixture>;

/// <summary>
/// What the stand-in received, as it echoes it.
/// </summary>
public record Echo(string Method, string Path, string? Query, Dictionary<string, string> Headers, string Body);

public class TestSettings : IHttpClientConfiguration
{
    public string BaseUrl { get; set; } = string.Empty;
    public string? Key { get; set; }
}

public interface ITestClient
{
    HttpClient HttpClient { get; }
}

public class TestClient(HttpClient httpClient) : ITestClient
{
    public HttpClient HttpClient => httpClient;
}
