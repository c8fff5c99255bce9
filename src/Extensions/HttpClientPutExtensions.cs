/*
 * Extension methods that send HTTP PUT requests through an HttpClient and return either the raw
 * HttpResponseMessage or an HttpResponseDetails holding the response body as bytes, a deserialized
 * value, a string, or no content. Most overloads that take query parameters build the final URI
 * with UriPathBuilder and forward to the matching plain-URI overload. The plain-URI overloads
 * check the client first, then run a local async function that records the request, sends the PUT,
 * reads the response, and attaches the recorded request to the result. The JSON-body variants send
 * through PutJsonAsync, which serializes the body into content and disposes that content once the
 * send has finished.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dallatix.Commons.HttpUtilities.Extensions;

/// <summary>
/// Overloads come in pairs: the one with queryParameters only builds the URI, and the one without
/// does the work.
/// </summary>
public static class HttpClientPutExtensions
{
	/// <summary>
	/// The URI is built before the forwarded call runs, so UriPathBuilder sees the arguments even
	/// when httpClient is null; the null check happens in the overload being called.
	/// </summary>
	public static Task<HttpResponseDetails<byte[]>> PutReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
		=> httpClient.PutReadAsByteArrayAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);

	public static Task<HttpResponseDetails<byte[]>> PutReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
	{
		// The check sits outside the async local function, so a null client throws
		// ArgumentNullException at call time rather than as a faulted task.
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails<byte[]>> SendAsync()
		{
			// The request is recorded before sending, with a null body, because the caller
			// supplies ready-made HttpContent rather than an object.
			var request = new HttpRequestDetails(httpClient, requestUri, null);
			// The using statement disposes the response message when SendAsync returns. The read
			// on the next line has already completed by then, so the returned details come only
			// from that read.
			using var responseMessage = await httpClient.PutAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
			// RequestDetails is assigned after the read, so it replaces any value the reader
			// placed on the result.
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails<T>> PutReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		=> httpClient.PutReadAsJsonAsync<T>(new UriPathBuilder(requestUri, queryParameters).Path, content, jsonSerializerSettings, cancellationToken);

	/// <summary>
	/// jsonSerializerSettings is used here only to deserialize the response body into T, because
	/// the request content is already built.
	/// </summary>
	public static Task<HttpResponseDetails<T>> PutReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, HttpContent content, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails<T>> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, null);
			using var responseMessage = await httpClient.PutAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			// The response message is still open during this await. The using declaration above
			// disposes it only after deserialization finishes.
			var response = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails<string>> PutReadAsStringAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
		=> httpClient.PutReadAsStringAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);

	public static Task<HttpResponseDetails<string>> PutReadAsStringAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails<string>> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, null);
			using var responseMessage = await httpClient.PutAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails> PutReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken cancellationToken = default)
		=> httpClient.PutReadIgnoreContentAsync(new UriPathBuilder(requestUri, queryParameters).Path, cancellationToken);

	/// <summary>
	/// The request has no caller-supplied content; the PUT on the next lines goes through this
	/// class's PutAsync overload, which sends an empty body.
	/// </summary>
	public static Task<HttpResponseDetails> PutReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, null);
			// HttpClient has no instance PutAsync that takes only a URI and a token, so this call
			// binds to the extension overload defined further down.
			using var responseMessage = await httpClient.PutAsync(requestUri, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails> PutReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, HttpContent content, CancellationToken cancellationToken = default)
		=> httpClient.PutReadIgnoreContentAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken);

	/// <summary>
	/// Same flow as the overload above, but the caller's content is sent and the response body is
	/// read and discarded.
	/// </summary>
	public static Task<HttpResponseDetails> PutReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, null);
			using var responseMessage = await httpClient.PutAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails<byte[]>> PutJsonReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		=> httpClient.PutJsonReadAsByteArrayAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);

	/// <summary>
	/// The body object is serialized to JSON by PutJsonAsync, and the response is returned as raw
	/// bytes.
	/// </summary>
	public static Task<HttpResponseDetails<byte[]>> PutJsonReadAsByteArrayAsync(this HttpClient httpClient, string requestUri, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails<byte[]>> SendAsync()
		{
			// Unlike the HttpContent overloads, the original body object is stored with the
			// request details.
			var request = new HttpRequestDetails(httpClient, requestUri, body);
			using var responseMessage = await httpClient.PutJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails<T>> PutJsonReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		=> httpClient.PutJsonReadAsJsonAsync<T>(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);

	/// <summary>
	/// The same jsonSerializerSettings instance serializes the outgoing body and deserializes the
	/// response into T.
	/// </summary>
	public static Task<HttpResponseDetails<T>> PutJsonReadAsJsonAsync<T>(this HttpClient httpClient, string requestUri, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails<T>> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, body);
			// PutJsonAsync has already disposed the serialized request content by the time this
			// returns. Only the response message is left for the using declaration to dispose.
			using var responseMessage = await httpClient.PutJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails<string>> PutJsonReadAsStringAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		=> httpClient.PutJsonReadAsStringAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);

	public static Task<HttpResponseDetails<string>> PutJsonReadAsStringAsync(this HttpClient httpClient, string requestUri, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails<string>> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, body);
			using var responseMessage = await httpClient.PutJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	public static Task<HttpResponseDetails> PutJsonReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		=> httpClient.PutJsonReadIgnoreContentAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);

	/// <summary>
	/// The body is serialized and sent, and the response content is read and discarded. The result
	/// carries the response details and the recorded request.
	/// </summary>
	public static Task<HttpResponseDetails> PutJsonReadIgnoreContentAsync(this HttpClient httpClient, string requestUri, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseDetails> SendAsync()
		{
			var request = new HttpRequestDetails(httpClient, requestUri, body);
			using var responseMessage = await httpClient.PutJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
			response.RequestDetails = request;
			return response;
		}
	}

	/// <summary>
	/// Thin forwarder: the query parameters are folded into the URI before the JSON overload below
	/// runs.
	/// </summary>
	public static Task<HttpResponseMessage> PutJsonAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
			=> httpClient.PutJsonAsync(new UriPathBuilder(requestUri, queryParameters).Path, body, jsonSerializerSettings, cancellationToken);

	/// <summary>
	/// The returned HttpResponseMessage is not disposed here, so the caller owns it and must
	/// dispose it.
	/// </summary>
	public static Task<HttpResponseMessage> PutJsonAsync(this HttpClient httpClient, string requestUri, object? body, JsonSerializerOptions? jsonSerializerSettings = null, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseMessage> SendAsync()
		{
			// AsJsonContentAsync is called as an extension, so a null body still reaches it; what
			// it produces in that case is decided there.
			var content = await body.AsJsonContentAsync(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
			// Disposing the content only after the awaited PutAsync completes keeps it alive for
			// the whole send.
			using (content)
			{
				// The await must stay inside the using block; returning the task directly would
				// dispose the content while the request might still be sending it.
				return await httpClient.PutAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			}
		}
	}

	/// <summary>
	/// Sends a PUT with an empty StringContent body; the caller owns the returned response message.
	/// </summary>
	public static Task<HttpResponseMessage> PutAsync(this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseMessage> SendAsync()
		{
			// A StringContent built from an empty string still sends a content header block with
			// zero length, rather than a request with no content object at all.
			using var content = new StringContent(string.Empty);
			return await httpClient.PutAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
		}
	}

	/// <summary>
	/// Unlike the other query overloads, this one does not forward: it builds the URI inside the
	/// local function, after the null check has passed.
	/// </summary>
	public static Task<HttpResponseMessage> PutAsync(this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, CancellationToken cancellationToken = default)
	{
		if (httpClient == null)
			throw new ArgumentNullException(nameof(httpClient));

		return SendAsync();

		async Task<HttpResponseMessage> SendAsync()
		{
			using var content = new StringContent(string.Empty);
			// The same empty-body approach as the overload above; the builder's Path becomes the
			// request URI.
			return await httpClient.PutAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken).ConfigureAwait(false);
		}
	}
}
