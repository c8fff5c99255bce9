/*
 * Extension methods that send HTTP POST requests and wrap the outcome in HttpResponseDetails,
 * reading the response body as bytes, a JSON-deserialized T or a string, or discarding it. Each
 * read method has an overload that takes query parameters; that overload builds the final path
 * with UriPathBuilder and forwards to the overload without them. The forwarded-to overload checks
 * the client and starts a local async function. That function records an HttpRequestDetails, sends
 * the request, reads the response message, attaches the recorded request to the result and
 * disposes the message. The PostJson variants send their body through PostJsonAsync, which
 * serializes an object with AsJsonContentAsync.
 */
using System.Text.Json;

namespace Dallatix.Commons.HttpUtilities.Extensions;

/// <summary>
/// The methods that return HttpResponseDetails dispose the HttpResponseMessage themselves, so the
/// result must already hold what the read step produced. PostJsonAsync and PostAsync instead hand
/// the undisposed message to the caller.
/// </summary>
public static class HttpClientPostExtensions
{
    /// <summary>
    /// Query-parameter overload for raw bytes: the path from UriPathBuilder replaces requestUri,
    /// and nothing else changes before forwarding.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> PostReadAsByteArrayAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        HttpContent        content,
        CancellationToken  cancellationToken = default)
    {
        // The UriPathBuilder is built here, before the client is null-checked in the target
        // overload.
        return PostReadAsByteArrayAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    public static Task<HttpResponseDetails<byte[]>> PostReadAsByteArrayAsync(
        this HttpClient httpClient,
        string requestUri,
        HttpContent content,
        CancellationToken cancellationToken = default)
    {
        // The check runs in this non-async method, so a null client throws ArgumentNullException
        // at the call itself rather than producing a faulted task. Moving it into PostCoreAsync
        // would change that timing.
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails<byte[]>> PostCoreAsync()
        {
            // The request is recorded before sending, and its body argument is null because only
            // an HttpContent was supplied and no source object is available. Only the JSON-body
            // variants further down record a body.
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            // The using declaration disposes the response message when PostCoreAsync returns,
            // after the awaited read has finished. ConfigureAwait(false) keeps continuations off
            // the caller's synchronization context.
            using var responseMessage = await httpClient.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            // RequestDetails is set only after a read succeeds. If sending or reading throws, no
            // response details are returned at all.
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload for a typed JSON result. The same serializer options and token are
    /// passed through unchanged.
    /// </summary>
    public static Task<HttpResponseDetails<T>> PostReadAsJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        HttpContent        content,
        JsonSerializerOptions?              jsonSerializerSettings = default,
        CancellationToken                   cancellationToken      = default)
    {
        return PostReadAsJsonAsync<T>(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, content, jsonSerializerSettings, cancellationToken);
    }

    public static Task<HttpResponseDetails<T>> PostReadAsJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        HttpContent content,
        JsonSerializerOptions? jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails<T>> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using var responseMessage = await httpClient.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
            // Here the options affect only how the response body is deserialized into T. The
            // outgoing HttpContent is sent as given.
            var response = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload for reading the response body as a string.
    /// </summary>
    public static Task<HttpResponseDetails<string>> PostReadAsStringAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        HttpContent        content,
        CancellationToken  cancellationToken = default)
    {
        return PostReadAsStringAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    public static Task<HttpResponseDetails<string>> PostReadAsStringAsync(
        this HttpClient httpClient,
        string requestUri,
        HttpContent content,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails<string>> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using var responseMessage = await httpClient.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload that sends no request content and does not read the response body.
    /// </summary>
    public static Task<HttpResponseDetails> PostReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        CancellationToken  cancellationToken = default)
    {
        // This forwards to the content-free overload below, which ends up in this file's
        // empty-body PostAsync.
        return PostReadIgnoreContentAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, cancellationToken);
    }

    public static Task<HttpResponseDetails> PostReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            // HttpClient has no instance PostAsync that takes (string, CancellationToken), so this
            // call binds to the PostAsync extension near the end of this file. That extension
            // sends a StringContent built from string.Empty.
            using var responseMessage = await httpClient.PostAsync(requestUri, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload that sends the given content and discards the response body.
    /// </summary>
    public static Task<HttpResponseDetails> PostReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        HttpContent        content,
        CancellationToken  cancellationToken = default)
    {
        return PostReadIgnoreContentAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    public static Task<HttpResponseDetails> PostReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        HttpContent content,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            // The caller's HttpContent is passed straight to HttpClient and is never disposed by
            // these methods. Disposal stays with the caller.
            using var responseMessage = await httpClient.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload that serializes body as JSON and reads the response as bytes.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> PostJsonReadAsByteArrayAsync(
        this HttpClient    httpClient,
        string             requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        object             body,
        JsonSerializerOptions?  jsonSerializerSettings = default,
        CancellationToken  cancellationToken           = default)
    {
        return PostJsonReadAsByteArrayAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    public static Task<HttpResponseDetails<byte[]>> PostJsonReadAsByteArrayAsync(
    this HttpClient httpClient,
    string requestUri,
    object body,
    JsonSerializerOptions? jsonSerializerSettings = default,
    CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails<byte[]>> PostCoreAsync()
        {
            // Unlike the HttpContent variants, the JSON variants record the body object in the
            // request details.
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            // Serialization, sending and disposal of the JSON content happen inside PostJsonAsync.
            // Only the returned message is disposed here.
            using var responseMessage = await httpClient.PostJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload for sending a JSON body and reading a JSON response.
    /// </summary>
    public static Task<HttpResponseDetails<T>> PostJsonReadAsJsonAsync<T>(
        this HttpClient    httpClient,
        string             requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        object             body,
        JsonSerializerOptions?   jsonSerializerSettings = default,
        CancellationToken  cancellationToken            = default)
    {
        return PostJsonReadAsJsonAsync<T>(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    public static Task<HttpResponseDetails<T>> PostJsonReadAsJsonAsync<T>(
        this HttpClient httpClient,
        string requestUri,
        object body,
        JsonSerializerOptions? jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails<T>> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using var responseMessage = await httpClient.PostJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            // The same jsonSerializerSettings is used twice: once to serialize body in
            // PostJsonAsync and once to deserialize the response into T. Changing the options
            // affects both directions.
            var response = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload that sends a JSON body and reads the response as a string.
    /// </summary>
    public static Task<HttpResponseDetails<string>> PostJsonReadAsStringAsync(
        this HttpClient    httpClient,
        string             requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        object             body,
        JsonSerializerOptions?  jsonSerializerSettings = default,
        CancellationToken  cancellationToken           = default)
    {
        return PostJsonReadAsStringAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    public static Task<HttpResponseDetails<string>> PostJsonReadAsStringAsync(
        this HttpClient httpClient,
        string requestUri,
        object body,
        JsonSerializerOptions? jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails<string>> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using var responseMessage = await httpClient.PostJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload that sends a JSON body and ignores the response content.
    /// </summary>
    public static Task<HttpResponseDetails> PostJsonReadIgnoreContentAsync(
        this HttpClient    httpClient,
        string             requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        object             body,
        JsonSerializerOptions?        jsonSerializerSettings = default,
        CancellationToken  cancellationToken                 = default)
    {
        return PostJsonReadIgnoreContentAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    public static Task<HttpResponseDetails> PostJsonReadIgnoreContentAsync(
        this HttpClient httpClient,
        string requestUri,
        object body,
        JsonSerializerOptions? jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseDetails> PostCoreAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using var responseMessage = await httpClient.PostJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
            response.RequestDetails = request;
            return response;
        }
    }

    /// <summary>
    /// Query-parameter overload of the raw JSON POST. It returns the HttpResponseMessage itself
    /// rather than response details.
    /// </summary>
    public static Task<HttpResponseMessage> PostJsonAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        object body,
        JsonSerializerOptions? jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        return PostJsonAsync(httpClient, new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    public static Task<HttpResponseMessage> PostJsonAsync(
        this HttpClient httpClient,
        string requestUri,
        object body,
        JsonSerializerOptions? jsonSerializerSettings = default,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseMessage> PostCoreAsync()
        {
            // The JSON content is disposed when PostCoreAsync returns, which happens only after
            // PostAsync has completed. It is never reused.
            using var jsonContent = await body.AsJsonContentAsync(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            // The response message is returned undisposed, so the caller owns it and must dispose
            // it. The Post*Read* methods above do this with their using declarations.
            return await httpClient.PostAsync(requestUri, jsonContent, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Sends a POST with a StringContent built from string.Empty rather than null content. The
    /// content object is disposed once the response arrives.
    /// </summary>
    public static Task<HttpResponseMessage> PostAsync(
        this HttpClient httpClient,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseMessage> PostCoreAsync()
        {
            using var content = new StringContent(string.Empty);
            return await httpClient.PostAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Unlike the other query-parameter overloads, this one does its own null check and builds the
    /// path inside PostCoreAsync. As a result, UriPathBuilder runs only after the client check has
    /// passed.
    /// </summary>
    public static Task<HttpResponseMessage> PostAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null)
            throw new ArgumentNullException(nameof(httpClient));

        return PostCoreAsync();

        async Task<HttpResponseMessage> PostCoreAsync()
        {
            using var content = new StringContent(string.Empty);
            // The explicit HttpContent argument makes this bind to HttpClient's own PostAsync
            // rather than recursing into this extension.
            return await httpClient.PostAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken).ConfigureAwait(false);
        }
    }
}
