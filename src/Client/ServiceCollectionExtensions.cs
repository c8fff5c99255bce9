/*
 * Registers typed HttpClients whose base address and default headers come from a bound settings
 * object, chosen by flags. Each public overload first binds TConfiguration, from a delegate, a
 * configuration section or a named section, and then calls a private AddConfiguredHttpClient,
 * which attaches a retry policy and a configure callback. That callback, ConfigureClient, reads
 * the bound settings back from the service provider, checks the URL and key, sets BaseAddress and
 * adds the key, bearer and version headers. Binding has to come before the callback reads the
 * settings, so every overload calls Configure before it registers the client.
 */
using System.Reflection;
using Dallatix.Commons.HttpUtilities.RetryPolicies;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Polly;
using Polly.Extensions.Http;

namespace Dallatix.Commons.HttpUtilities.Client;

public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Binds the settings through a delegate into the unnamed options instance. A null retryPolicy
    /// falls back to the library default.
    /// </summary>
    public static IServiceCollection AddHttpClient<TClientService, TClientImplementation, TConfiguration>(
        this IServiceCollection services,
        Action<TConfiguration> configureOptions,
        EClientOptions clientOptions,
        IAsyncPolicy<HttpResponseMessage>? retryPolicy = default)
        where TClientService : class
        where TClientImplementation : class, TClientService
        where TConfiguration : class, IHttpClientConfiguration, new()
    {
        services.Configure(configureOptions);
        AddConfiguredHttpClient<TClientService, TClientImplementation, TConfiguration>(
            services,
            clientOptions,
            retryPolicy);
        return services;
    }

    /// <summary>
    /// Works like the delegate overload, but binds TConfiguration from a configuration section.
    /// </summary>
    public static IServiceCollection AddHttpClient<TClientService, TClientImplementation, TConfiguration>(
        this IServiceCollection services,
        IConfiguration configuration,
        EClientOptions clientOptions,
        IAsyncPolicy<HttpResponseMessage>? retryPolicy = default)
        where TClientService : class
        where TClientImplementation : class, TClientService
        where TConfiguration : class, IHttpClientConfiguration, new()
    {
        services.Configure<TConfiguration>(configuration);
        AddConfiguredHttpClient<TClientService, TClientImplementation, TConfiguration>(
            services,
            clientOptions,
            retryPolicy);
        return services;
    }

    /// <summary>
    /// Binds the settings under the given name and registers a named typed client. ConfigureClient
    /// later reads the settings back with this same name.
    /// </summary>
    public static IServiceCollection AddHttpClient<TClientService, TClientImplementation, TConfiguration>(
        this IServiceCollection services,
        string name,
        IConfiguration configuration,
        EClientOptions clientOptions,
        IAsyncPolicy<HttpResponseMessage>? retryPolicy = default)
        where TClientService : class
        where TClientImplementation : class, TClientService
        where TConfiguration : class, IHttpClientConfiguration, new()
    {
        services.Configure<TConfiguration>(name, configuration);
        AddConfiguredHttpClient<TClientService, TClientImplementation, TConfiguration>(
            services,
            name,
            clientOptions,
            retryPolicy);
        return services;
    }

    /// <summary>
    /// Registers the typed client with a configure callback and a policy handler. The callback runs
    /// when the factory builds a client, so bad settings throw when the client is resolved, not
    /// during registration.
    /// </summary>
    private static void AddConfiguredHttpClient<TClientService, TClientImplementation, TConfiguration>(
        this IServiceCollection services,
        EClientOptions clientOptions,
        IAsyncPolicy<HttpResponseMessage>? retryPolicy = default)
        where TClientService : class
        where TClientImplementation : class, TClientService
        where TConfiguration : class, IHttpClientConfiguration, new()
    {
        retryPolicy ??= DefaultRetryPolicies.GetDefaultHttpRetryPolicy();

        services.AddHttpClient<TClientService, TClientImplementation>((serviceProvider, httpClient) =>
                ConfigureClient<TClientService, TClientImplementation, TConfiguration>(
                    serviceProvider,
                    httpClient,
                    clientOptions))
            .AddPolicyHandler(retryPolicy);
    }

    private static void AddConfiguredHttpClient<TClientService, TClientImplementation, TConfiguration>(
        this IServiceCollection services,
        string name,
        EClientOptions clientOptions,
        IAsyncPolicy<HttpResponseMessage>? retryPolicy = default)
        where TClientService : class
        where TClientImplementation : class, TClientService
        where TConfiguration : class, IHttpClientConfiguration, new()
    {
        // A null, empty or whitespace name throws before any client is registered.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException($"The name for http client service {typeof(TClientImplementation).FullName}, configuration {typeof(TConfiguration)}, is missing");
        }

        retryPolicy ??= DefaultRetryPolicies.GetDefaultHttpRetryPolicy();

        services.AddHttpClient<TClientService, TClientImplementation>(name, (serviceProvider, httpClient) =>
            ConfigureClient<TClientService, TClientImplementation, TConfiguration>(
                serviceProvider,
                httpClient,
                clientOptions,
                name))
            .AddPolicyHandler(retryPolicy);
    }

    /// <summary>
    /// Resolves the settings, checks them against the flags, and then applies the base address and
    /// headers to the new HttpClient.
    /// </summary>
    private static void ConfigureClient<TClientService, TClientImplementation, TConfiguration>(
        IServiceProvider serviceProvider,
        HttpClient httpClient,
        EClientOptions clientOptions,
        string? name = null)
        where TClientService : class
        where TClientImplementation : class, TClientService
        where TConfiguration : class, IHttpClientConfiguration, new()
    {
        // A named client reads the settings bound under its own name.
        var options = name is null
            ? serviceProvider.GetRequiredService<IOptions<TConfiguration>>()
            : Options.Create(serviceProvider.GetRequiredService<IOptionsMonitor<TConfiguration>>().Get(name));
        bool isBaseUrlMissing = string.IsNullOrWhiteSpace(options.Value.BaseUrl);

        // A key is required only when a flag sends one: AzureFunction sends it as the
        // functions-key header and BearerAuthorizationHeader sends it as the Authorization value,
        // while AnonymousAzureFunction needs none. If both the URL and the key are blank, one
        // combined message is thrown; otherwise a blank key is reported before a blank URL.
        if (clientOptions.HasFlag(EClientOptions.AzureFunction) || clientOptions.HasFlag(EClientOptions.BearerAuthorizationHeader))
        {
            bool isOptionKeyMissing = string.IsNullOrWhiteSpace(options.Value.Key);
            if (isBaseUrlMissing && isOptionKeyMissing)
            {
                throw new ArgumentException($"The base URL and key for http client service {typeof(TClientImplementation).FullName}, configuration {typeof(TConfiguration)}, are missing");
            }
            if (isOptionKeyMissing)
            {
                throw new ArgumentException($"The key for http client service {typeof(TClientImplementation).FullName}, configuration {typeof(TConfiguration)}, is missing");
            }
        }

        // Every flag combination, None included, needs a base URL.
        if (isBaseUrlMissing)
        {
            throw new ArgumentException($"The base URL for http client service {typeof(TClientImplementation).FullName}, configuration {typeof(TConfiguration)}, is missing");
        }

        // Both function flags pass the URL through GetFunctionBaseUri; any other flags use the URL
        // exactly as given.
        httpClient.BaseAddress = clientOptions.HasFlag(EClientOptions.AzureFunction) ||
                                 clientOptions.HasFlag(EClientOptions.AnonymousAzureFunction)
            ? GetFunctionBaseUri(options.Value.BaseUrl, Constants.AZURE_FUNCTIONS_BASE_PATH)
            : new Uri(options.Value.BaseUrl);

        // When both AzureFunction and BearerAuthorizationHeader are set, both headers are added,
        // and each uses the same Key.
        if (clientOptions.HasFlag(EClientOptions.AzureFunction))
        {
            httpClient.DefaultRequestHeaders.Add(Constants.HTTP_HEADER_FUNCTIONS_KEY, options.Value.Key);
        }

        if (clientOptions.HasFlag(EClientOptions.BearerAuthorizationHeader))
        {
            httpClient.DefaultRequestHeaders.Add(Constants.HTTP_HEADER_AUTHORIZATION,
                $"{Constants.BEARER_AUTHORIZATION_PREFIX}{options.Value.Key}");
        }

        // The file version of the implementation's assembly is sent as a client version header
        // when it is present and not blank; without the attribute, no header is added.
        var version = typeof(TClientImplementation).Assembly.GetCustomAttribute<AssemblyFileVersionAttribute>()?.Version;
        if (!string.IsNullOrWhiteSpace(version))
        {
            httpClient.DefaultRequestHeaders.Add(Constants.HTTP_HEADER_VERSION, version);
        }
    }

    /// <summary>
    /// Appends basePath only to a URL with no path. For a bare scheme and host, AbsolutePath is
    /// '/', so combining it with '/api/' gives host/api/. A URL that already has a path, such as
    /// /v1, is returned unchanged.
    /// </summary>
    private static Uri GetFunctionBaseUri(string url, string basePath)
    {
        var uri = new Uri(url);
        if (uri.AbsolutePath == Constants.EMPTY_PATH)
        {
            uri = new Uri(uri, basePath);
        }

        return uri;
    }
}
