/*
 * Extension methods on HttpClient that send a HEAD request, with overloads taking a string URI
 * plus query parameters, a string URI, or a Uri. The query-parameter overload builds the path with
 * UriPathBuilder and forwards to the string overload.
 */
namespace Dallatix.Commons.HttpUtilities.Extensions;

public static class HttpClientHeadExtensions
{
    public static Task<HttpResponseMessage> HeadAsync(
        this HttpClient httpClient,
        string requestUri,
        IEnumerable<KeyValuePair<string, string>> queryParameters,
        CancellationToken cancellationToken = default)
    {
        var uriPathBuilder = new UriPathBuilder(requestUri, queryParameters);

        return HeadAsync(httpClient, uriPathBuilder.Path, cancellationToken);
    }

    /// <exception cref="ArgumentNullException"></exception>
    public static async Task<HttpResponseMessage> HeadAsync(
        this HttpClient httpClient,
        string requestUri,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));

        // The request is disposed when the method returns, which is why SendAsync is awaited here
        // instead of its task being returned directly; the response itself is not disposed, so the
        // caller owns it.
        using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Head, requestUri);

        return await httpClient.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(false);
    }

    /// <exception cref="ArgumentNullException"></exception>
    public static async Task<HttpResponseMessage> HeadAsync(
        this HttpClient httpClient,
        Uri requestUri,
        CancellationToken cancellationToken = default)
    {
        if (httpClient == null) throw new ArgumentNullException(nameof(httpClient));

        using var httpRequestMessage = new HttpRequestMessage(HttpMethod.Head, requestUri);

        return await httpClient.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(false);
    }
}
