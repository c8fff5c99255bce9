/*
 * Extension methods on HttpClient that send a GET request and pass the response to a matching
 * reader for bytes, JSON, a string, or no body. Each reader has two overloads: one merges query
 * parameters into the URI through UriPathBuilder and forwards its Path, and the other does the
 * work. The working overload records the client and URI in an HttpRequestDetails before sending,
 * awaits GetAsync, reads the response through the same-named HttpResponseMessage extension, and
 * attaches the recorded request to the result. The response message is disposed on return, so the
 * reader must finish inside the method.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;
using Dallatix.Commons.HttpUtilities.Extensions;

namespace Dallatix.Commons.HttpUtilities.Extensions;

public static class HttpClientGetExtensions
{
    /// <summary>
    /// Builds the final URI from requestUri and queryParameters, then delegates; it does no null
    /// check of its own, so a null httpClient surfaces as a faulted task from the overload it
    /// calls.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> GetReadAsByteArrayAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        CancellationToken cancellationToken = default)
    {
        var uriPathBuilder = new UriPathBuilder(requestUri, queryParameters);

        return GetReadAsByteArrayAsync(httpClient, uriPathBuilder.Path, cancellationToken);
    }

    /// <exception cref="ArgumentNullException"></exception>
    public static async Task<HttpResponseDetails<byte[]>> GetReadAsByteArrayAsync(
        this HttpClient httpClient,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        // The check runs before the first await, so in this async method the exception is carried
        // by the returned task rather than thrown at the call site.
        if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));

        // Captured before sending so the result can report which client and URI produced it, since
        // the reader builds the response details separately.
        var request = new HttpRequestDetails(httpClient, requestUri);

        // The using declaration disposes the response when the method returns, so the body read
        // below must be awaited first or it would run against a disposed message.
        // ConfigureAwait(false) keeps continuations off any captured synchronization context.
        using var responseMessage = await httpClient.GetAsync(requestUri, cancellationToken)
            .ConfigureAwait(false);

        var responseDetails = await responseMessage
            .ReadAsByteArrayAsync(cancellationToken)
            .ConfigureAwait(false);

        // The reader builds the result without request information, so the details captured above
        // are attached here.
        responseDetails.RequestDetails = request;

        return responseDetails;
    }

    /// <summary>
    /// GET a response (Json). Upon success the response body is deserialized into an object of the requested Type.
    /// </summary>
    public static Task<HttpResponseDetails<T>> GetReadAsJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        JsonSerializerOptions jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        // Same path building as the byte overload; jsonSerializerSettings is passed through
        // unchanged, including when it is left as null by default.
        var uriPathBuilder = new UriPathBuilder(requestUri, queryParameters);

        return GetReadAsJsonAsync<T>(httpClient, uriPathBuilder.Path, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// GET a response (Json). Upon success the response body is deserialized into an object of the requested Type.
    /// </summary>
    public static async Task<HttpResponseDetails<T>> GetReadAsJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        JsonSerializerOptions jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));

        var request = new HttpRequestDetails(httpClient, requestUri);

        using var responseMessage = await httpClient.GetAsync(requestUri, cancellationToken)
            .ConfigureAwait(false);

        // Deserialization into T happens inside the reader while the response is still alive; how
        // a failed status or malformed JSON is reported is up to that reader.
        var responseDetails = await responseMessage
            .ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken)
            .ConfigureAwait(false);

        responseDetails.RequestDetails = request;

        return responseDetails;
    }

    /// <summary>
    /// GET a response (String). Upon success the response body is read as string.
    /// </summary>
    public static Task<HttpResponseDetails<string>> GetReadAsStringAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        CancellationToken cancellationToken = default)
    {
        var uriPathBuilder = new UriPathBuilder(requestUri, queryParameters);

        return GetReadAsStringAsync(httpClient, uriPathBuilder.Path, cancellationToken);
    }

    /// <summary>
    /// GET a response (String). Upon success the response body is read as string.
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static async Task<HttpResponseDetails<string>> GetReadAsStringAsync(
        this HttpClient httpClient,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));

        var request = new HttpRequestDetails(httpClient, requestUri);

        using var responseMessage = await httpClient.GetAsync(requestUri, cancellationToken)
            .ConfigureAwait(false);

        var responseDetails = await responseMessage
            .ReadAsStringAsync(cancellationToken)
            .ConfigureAwait(false);

        responseDetails.RequestDetails = request;

        return responseDetails;
    }

    /// <summary>
    /// GET a response. Response body will be discarded (if present).
    /// </summary>
    public static Task<HttpResponseDetails> GetReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        CancellationToken cancellationToken = default)
    {
        var uriPathBuilder = new UriPathBuilder(requestUri, queryParameters);

        return GetReadIgnoreContentAsync(httpClient, uriPathBuilder.Path, cancellationToken);
    }

    /// <summary>
    /// GET a response. Response body will be discarded (if present).
    /// </summary>
    /// <exception cref="ArgumentNullException"></exception>
    public static async Task<HttpResponseDetails> GetReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));

        var request = new HttpRequestDetails(httpClient, requestUri);

        // Even though the body is discarded, the response is still disposed only after
        // ReadIgnoreContentAsync completes.
        using var responseMessage = await httpClient.GetAsync(requestUri, cancellationToken)
            .ConfigureAwait(false);

        var responseDetails = await responseMessage
            .ReadIgnoreContentAsync(cancellationToken)
            .ConfigureAwait(false);

        responseDetails.RequestDetails = request;

        return responseDetails;
    }
}
