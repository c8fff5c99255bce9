/*
 * Sends HTTP DELETE requests through an HttpClient and turns each response into an
 * HttpResponseDetails result. The response can be read as bytes, as a string, as JSON deserialized
 * to T, or with its content ignored. Every overload that takes query parameters folds them and the
 * URI into one path with UriPathBuilder, then forwards to its sibling with the same reading mode.
 * Those siblings check the client, capture an HttpRequestDetails, send, read the response with the
 * matching Read* extension, and then attach the captured details to the result. Requests that
 * carry a body end in the DeleteAsync overloads at the bottom, which build an HttpRequestMessage
 * by hand and call SendAsync.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dallatix.Commons.HttpUtilities.Extensions;

/// <summary>
/// Methods come in pairs per reading mode. The query-parameter member of each pair only rewrites
/// the URI and delegates, so a change to sending or reading belongs in the overload that takes a
/// plain string URI.
/// </summary>
public static class HttpClientDeleteExtensions
{
    /// <summary>
    /// The path that UriPathBuilder produces replaces requestUri, and the content overload below
    /// does all the work. The client is null-checked there, after UriPathBuilder has already run.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> DeleteReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadAsByteArrayAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    /// <summary>
    /// Reads the response content as raw bytes. The null check runs before the local async function
    /// starts, so a null client throws ArgumentNullException at the call itself rather than
    /// faulting the returned task. Moving the check into ExecuteAsync would change where callers
    /// see it.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> DeleteReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<byte[]>> ExecuteAsync()
        {
            // Captured before sending. Overloads that take HttpContent record no body object; only
            // the JSON overloads further down pass one. The send call below binds to this class's
            // DeleteAsync(string, HttpContent, CancellationToken), because HttpClient itself has
            // no DELETE method that takes content.
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // The using declaration disposes the response when ExecuteAsync returns, which happens
            // only after this read has completed. The same token cancels both the send and the
            // read.
            HttpResponseDetails<byte[]> result = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // Assigned after reading, so any RequestDetails the reader put on the result is
            // replaced with the one captured before sending.
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// Body-less byte read. The query parameters are merged into the path, then the call delegates
    /// to the overload below.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> DeleteReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadAsByteArrayAsync(new UriPathBuilder(requestUri, queryParameters).Path, cancellationToken);
    }

    /// <summary>
    /// Same flow as the content overload, but with no request body.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> DeleteReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<byte[]>> ExecuteAsync()
        {
            // The DELETE call below binds to HttpClient's own DeleteAsync(string,
            // CancellationToken), since instance methods take precedence over extensions. No
            // HttpRequestMessage is built by this class on this path.
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            HttpResponseDetails<byte[]> result = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// Body-less JSON read, with query parameters folded into the path before delegating.
    /// </summary>
    public static Task<HttpResponseDetails<T>> DeleteReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadAsJsonAsync<T>(new UriPathBuilder(requestUri, queryParameters).Path, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// Deserializes the response content into T through ReadAsJsonAsync.
    /// </summary>
    public static Task<HttpResponseDetails<T>> DeleteReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<T>> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // jsonSerializerSettings is used here only to read the response, and it is passed
            // through unchanged even when null.
            HttpResponseDetails<T> result = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// JSON read with caller-supplied content; the path is built first, then the call delegates.
    /// </summary>
    public static Task<HttpResponseDetails<T>> DeleteReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadAsJsonAsync<T>(new UriPathBuilder(requestUri, queryParameters).Path, content, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// Sends the given HttpContent and deserializes the reply into T.
    /// </summary>
    public static Task<HttpResponseDetails<T>> DeleteReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, HttpContent content, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<T>> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // The result type follows T. The captured details still carry a null body, even though
            // content was sent.
            HttpResponseDetails<T> result = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// Body-less string read, with query parameters merged into the path.
    /// </summary>
    public static Task<HttpResponseDetails<string>> DeleteReadAsStringAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadAsStringAsync(new UriPathBuilder(requestUri, queryParameters).Path, cancellationToken);
    }

    /// <summary>
    /// Returns the response content as a string inside HttpResponseDetails&lt;string&gt;.
    /// </summary>
    public static Task<HttpResponseDetails<string>> DeleteReadAsStringAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<string>> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // Read before the response is disposed at the end of ExecuteAsync.
            HttpResponseDetails<string> result = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// String read with caller-supplied content; it delegates after building the path.
    /// </summary>
    public static Task<HttpResponseDetails<string>> DeleteReadAsStringAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadAsStringAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    /// <summary>
    /// The content goes through this class's DeleteAsync overload, which disposes it once the
    /// request completes.
    /// </summary>
    public static Task<HttpResponseDetails<string>> DeleteReadAsStringAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<string>> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            HttpResponseDetails<string> result = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// Body-less DELETE whose result carries no payload; the query parameters are merged into the
    /// path first.
    /// </summary>
    public static Task<HttpResponseDetails> DeleteReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadIgnoreContentAsync(new UriPathBuilder(requestUri, queryParameters).Path, cancellationToken);
    }

    /// <summary>
    /// Returns the non-generic HttpResponseDetails, for callers that need only the response
    /// metadata.
    /// </summary>
    public static Task<HttpResponseDetails> DeleteReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // No value is extracted, but the read is still awaited before the response is
            // disposed.
            HttpResponseDetails result = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// Content-carrying variant of the ignore-content read; it delegates after building the path.
    /// </summary>
    public static Task<HttpResponseDetails> DeleteReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteReadIgnoreContentAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    /// <summary>
    /// As with the other content overloads, the caller's HttpContent is disposed along with the
    /// request message.
    /// </summary>
    public static Task<HttpResponseDetails> DeleteReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, null);
            using HttpResponseMessage responseMessage = await httpClient.DeleteAsync(requestUri, content, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // Result metadata comes from the reader, and RequestDetails is then overwritten below.
            HttpResponseDetails result = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// JSON-body DELETE read as bytes, with the query parameters folded into the path.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> DeleteJsonReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteJsonReadAsByteArrayAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// Serializes body to JSON through DeleteJsonAsync, then reads the reply as a byte array.
    /// </summary>
    public static Task<HttpResponseDetails<byte[]>> DeleteJsonReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<byte[]>> ExecuteAsync()
        {
            // The JSON overloads record the body object itself in the request details, not its
            // serialized form.
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using HttpResponseMessage responseMessage = await httpClient.DeleteJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            HttpResponseDetails<byte[]> result = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// JSON body in and JSON out, with the query parameters merged into the path first.
    /// </summary>
    public static Task<HttpResponseDetails<T>> DeleteJsonReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteJsonReadAsJsonAsync<T>(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// One options instance drives both directions of the exchange.
    /// </summary>
    public static Task<HttpResponseDetails<T>> DeleteJsonReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<T>> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using HttpResponseMessage responseMessage = await httpClient.DeleteJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // The same jsonSerializerSettings serialize the request body in DeleteJsonAsync and
            // deserialize the response here, so naming or converter settings apply both ways.
            HttpResponseDetails<T> result = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// JSON-body DELETE read as a string, delegating after building the path.
    /// </summary>
    public static Task<HttpResponseDetails<string>> DeleteJsonReadAsStringAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteJsonReadAsStringAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// Serializes body, sends it, and returns the reply text.
    /// </summary>
    public static Task<HttpResponseDetails<string>> DeleteJsonReadAsStringAsync(this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails<string>> ExecuteAsync()
        {
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using HttpResponseMessage responseMessage = await httpClient.DeleteJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            HttpResponseDetails<string> result = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// JSON-body DELETE whose reply content is not read into a value; the query parameters are
    /// merged first.
    /// </summary>
    public static Task<HttpResponseDetails> DeleteJsonReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteJsonReadIgnoreContentAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// The result holds the response metadata plus the captured request details, which include the
    /// body object.
    /// </summary>
    public static Task<HttpResponseDetails> DeleteJsonReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        async Task<HttpResponseDetails> ExecuteAsync()
        {
            // The captured body lets callers inspect what was sent alongside the response
            // metadata.
            var request = new HttpRequestDetails(httpClient, requestUri, body);
            using HttpResponseMessage responseMessage = await httpClient.DeleteJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            HttpResponseDetails result = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            result.RequestDetails = request;
            return result;
        }
    }

    /// <summary>
    /// Raw-response JSON DELETE with query parameters folded into the path.
    /// </summary>
    public static Task<HttpResponseMessage> DeleteJsonAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteJsonAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);
    }

    /// <summary>
    /// Returns the HttpResponseMessage itself. Disposing it is left to the caller, while the
    /// serialized content is disposed here once sending completes.
    /// </summary>
    public static Task<HttpResponseMessage> DeleteJsonAsync(this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        // Serialization finishes before any request is built, so if AsJsonContentAsync throws,
        // nothing is sent.
        async Task<HttpResponseMessage> ExecuteAsync()
        {
            using HttpContent content = await body.AsJsonContentAsync(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
            // Goes through the string DeleteAsync overload below. Disposing that request message
            // disposes this content too, and the using above then disposes it again;
            // HttpContent.Dispose can be called more than once.
            return await httpClient.DeleteAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Content-carrying DELETE that returns the raw response, with the query parameters merged into
    /// the path before delegating.
    /// </summary>
    public static Task<HttpResponseMessage> DeleteAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
    {
        return httpClient.DeleteAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);
    }

    /// <summary>
    /// Builds the DELETE by hand, because HttpClient's built-in DeleteAsync has no content
    /// parameter. A null content gives a DELETE without a body. A relative requestUri is resolved
    /// by HttpClient against its BaseAddress.
    /// </summary>
    public static Task<HttpResponseMessage> DeleteAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        // Disposing the HttpRequestMessage also disposes its Content, so the caller's HttpContent
        // cannot be reused after this call returns.
        async Task<HttpResponseMessage> ExecuteAsync()
        {
            using HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, requestUri) { Content = content };
            // SendAsync without an HttpCompletionOption waits until the response content is
            // buffered, so the returned message is still readable after the request is disposed.
            // The returned message belongs to the caller.
            return await httpClient.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }

    /// <summary>
    /// Uri-typed twin of the overload above. A null requestUri leaves the request URI unset, so
    /// HttpClient falls back to its BaseAddress and throws InvalidOperationException if that is
    /// null too.
    /// </summary>
    public static Task<HttpResponseMessage> DeleteAsync(this HttpClient httpClient, Uri? requestUri, HttpContent content, CancellationToken cancellationToken = default)
    {
        if(httpClient == null) throw new ArgumentNullException(nameof(httpClient));
        return ExecuteAsync();

        // Request disposal follows the same rules as the string overload: the content is disposed,
        // and the response is not.
        async Task<HttpResponseMessage> ExecuteAsync()
        {
            using HttpRequestMessage httpRequestMessage = new HttpRequestMessage(HttpMethod.Delete, requestUri) { Content = content };
            // The response is returned undisposed, and the caller owns it.
            return await httpClient.SendAsync(httpRequestMessage, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
        }
    }
}
