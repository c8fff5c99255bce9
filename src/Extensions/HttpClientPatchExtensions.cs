/*
 * Extension methods on HttpClient that send PATCH requests and return either the raw
 * HttpResponseMessage or an HttpResponseDetails wrapper. The wrapper holds the reply read as
 * bytes, as a deserialized JSON value or as a string, or is read with the ignore-content helper.
 * Each overload taking query parameters builds a path from the URI and those parameters with
 * UriPathBuilder, then forwards to its sibling without them. That sibling checks the client for
 * null at once, then runs a local async Core that records an HttpRequestDetails, sends the
 * request, reads the reply through a response-message helper and attaches the recorded request to
 * the result. JSON-body variants serialize through PatchJsonAsync, and no-body variants send an
 * empty StringContent.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Dallatix.Commons.HttpUtilities.Extensions
{
	/// <summary>
	/// Stateless: every method works only on its arguments and keeps nothing between calls.
	/// </summary>
	public static class HttpClientPatchExtensions
	{
		/// <summary>
		/// Query-parameter overloads like this one do no null check of their own, so UriPathBuilder
		/// runs first and a null client is only rejected by the overload it forwards to.
		/// </summary>
		public static Task<HttpResponseDetails<byte[]>> PatchReadAsByteArrayAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters,
			HttpContent content, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchReadAsByteArrayAsync(path, content, cancellationToken);
		}

		public static Task<HttpResponseDetails<byte[]>> PatchReadAsByteArrayAsync(
			this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
		{
			// Throwing here, outside the async local function, makes a null client fail at the
			// call itself instead of being stored in the returned Task; every overload below that
			// checks the client uses the same split.
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails<byte[]>> Core()
			{
				// The details are taken from the client and the final URI, so for query-parameter
				// overloads they record the already built path.
				var request = new HttpRequestDetails(httpClient, requestUri);

				// The response message is disposed when Core returns, after the read below has
				// finished, so the returned details object must not depend on the message staying
				// open.
				using var responseMessage = await httpClient.PatchAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
				var response = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
				// The read helper's result is completed here with the request record, so callers
				// can see which client and URI produced the reply.
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails<T>> PatchReadAsJsonAsync<T>(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters,
			HttpContent content, JsonSerializerOptions jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		{
			// The options passed here only affect how the reply is deserialized; the supplied
			// content is sent as it is.
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchReadAsJsonAsync<T>(path, content, jsonSerializerSettings, cancellationToken);
		}

		public static Task<HttpResponseDetails<T>> PatchReadAsJsonAsync<T>(
			this HttpClient httpClient, string requestUri, HttpContent content, JsonSerializerOptions jsonSerializerSettings = null,
			CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			// Core is a local async function, so it reads the validated arguments through its
			// closure and its body starts only after the null check above.
			async Task<HttpResponseDetails<T>> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri);

				using var responseMessage = await httpClient.PatchAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
				// T is deserialized with the caller's options, or with null when they are omitted,
				// and the read helper receives them unchanged.
				var response = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails<string>> PatchReadAsStringAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters,
			HttpContent content, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchReadAsStringAsync(path, content, cancellationToken);
		}

		public static Task<HttpResponseDetails<string>> PatchReadAsStringAsync(
			this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails<string>> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri);

				using var responseMessage = await httpClient.PatchAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
				// Same flow as the byte and JSON variants; only the read helper differs.
				var response = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		/// <summary>
		/// No body is passed here; the forwarded overload ends in the content-less PatchAsync at
		/// the end of the file, which sends an empty StringContent.
		/// </summary>
		public static Task<HttpResponseDetails> PatchReadIgnoreContentAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters,
			CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchReadIgnoreContentAsync(path, cancellationToken);
		}

		public static Task<HttpResponseDetails> PatchReadIgnoreContentAsync(
			this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri);

				// This two-argument PatchAsync is the extension defined below, so the request goes
				// out with an empty string body rather than no content at all.
				using var responseMessage = await httpClient.PatchAsync(requestUri, cancellationToken).ConfigureAwait(false);
				var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails> PatchReadIgnoreContentAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters,
			HttpContent content, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchReadIgnoreContentAsync(path, content, cancellationToken);
		}

		public static Task<HttpResponseDetails> PatchReadIgnoreContentAsync(
			this HttpClient httpClient, string requestUri, HttpContent content, CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri);

				// Unlike the overload above, the caller's own content is sent; the reply is then
				// read with the same ignore-content helper.
				using var responseMessage = await httpClient.PatchAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
				var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails<byte[]>> PatchJsonReadAsByteArrayAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body,
			JsonSerializerOptions jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchJsonReadAsByteArrayAsync(path, body, jsonSerializerSettings, cancellationToken);
		}

		public static Task<HttpResponseDetails<byte[]>> PatchJsonReadAsByteArrayAsync(
			this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions jsonSerializerSettings = null,
			CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails<byte[]>> Core()
			{
				// JSON variants also pass the body object into the request details, so the record
				// keeps the object that was serialized alongside the client and URI.
				var request = new HttpRequestDetails(httpClient, requestUri, body);

				// PatchJsonAsync creates and disposes the serialized content itself; only the
				// response message is owned and disposed here.
				using var responseMessage = await httpClient.PatchJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken)
					.ConfigureAwait(false);

				var response = await responseMessage.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails<T>> PatchJsonReadAsJsonAsync<T>(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body,
			JsonSerializerOptions jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchJsonReadAsJsonAsync<T>(path, body, jsonSerializerSettings, cancellationToken);
		}

		public static Task<HttpResponseDetails<T>> PatchJsonReadAsJsonAsync<T>(
			this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions jsonSerializerSettings = null,
			CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails<T>> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri, body);

				// A single options value serves both directions: it shapes the serialized request
				// body and is reused to deserialize the reply as T.
				using var responseMessage = await httpClient.PatchJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken)
					.ConfigureAwait(false);
				var response = await responseMessage.ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails<string>> PatchJsonReadAsStringAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body,
			JsonSerializerOptions jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchJsonReadAsStringAsync(path, body, jsonSerializerSettings, cancellationToken);
		}

		public static Task<HttpResponseDetails<string>> PatchJsonReadAsStringAsync(
			this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions jsonSerializerSettings = null,
			CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails<string>> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri, body);

				using var responseMessage = await httpClient.PatchJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken)
					.ConfigureAwait(false);
				var response = await responseMessage.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		public static Task<HttpResponseDetails> PatchJsonReadIgnoreContentAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body,
			JsonSerializerOptions jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchJsonReadIgnoreContentAsync(path, body, jsonSerializerSettings, cancellationToken);
		}

		public static Task<HttpResponseDetails> PatchJsonReadIgnoreContentAsync(
			this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions jsonSerializerSettings = null,
			CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseDetails> Core()
			{
				var request = new HttpRequestDetails(httpClient, requestUri, body);

				using var responseMessage = await httpClient.PatchJsonAsync(requestUri, body, jsonSerializerSettings, cancellationToken)
					.ConfigureAwait(false);
				// The reply to the JSON request is read with the ignore-content helper, so no
				// typed body is produced for the caller.
				var response = await responseMessage.ReadIgnoreContentAsync(cancellationToken).ConfigureAwait(false);
				response.RequestDetails = request;
				return response;
			}
		}

		/// <summary>
		/// Returns the raw HttpResponseMessage without disposing it, so the caller owns it and must
		/// dispose it.
		/// </summary>
		public static Task<HttpResponseMessage> PatchJsonAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters, object body,
			JsonSerializerOptions jsonSerializerSettings = null, CancellationToken cancellationToken = default)
		{
			var path = new UriPathBuilder(requestUri, queryParameters).Path;

			return httpClient.PatchJsonAsync(path, body, jsonSerializerSettings, cancellationToken);
		}

		public static Task<HttpResponseMessage> PatchJsonAsync(
			this HttpClient httpClient, string requestUri, object body, JsonSerializerOptions jsonSerializerSettings = null,
			CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseMessage> Core()
			{
				// The JSON content lives until the send completes and is disposed when Core exits,
				// while the response message is returned still open.
				using var content = await body.AsJsonContentAsync(jsonSerializerSettings, cancellationToken).ConfigureAwait(false);
				return await httpClient.PatchAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			}
		}

		public static Task<HttpResponseMessage> PatchAsync(
			this HttpClient httpClient, string requestUri, CancellationToken cancellationToken = default)
		{
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseMessage> Core()
			{
				// An empty StringContent is sent as the body so the content-taking PatchAsync
				// overload can carry the request; it is disposed once the response has arrived.
				using (var content = new StringContent(string.Empty))
					return await httpClient.PatchAsync(requestUri, content, cancellationToken).ConfigureAwait(false);
			}
		}

		public static Task<HttpResponseMessage> PatchAsync(
			this HttpClient httpClient, string requestUri, IEnumerable<KeyValuePair<string, string>> queryParameters,
			CancellationToken cancellationToken = default)
		{
			// Unlike the other query-parameter overloads, this one checks the client itself and
			// builds the path inside Core, so an exception from UriPathBuilder ends up in the
			// returned Task rather than being thrown at the call.
			if (httpClient == null)
				throw new ArgumentNullException(nameof(httpClient));

			return Core();

			async Task<HttpResponseMessage> Core()
			{
				using (var content = new StringContent(string.Empty))
					return await httpClient.PatchAsync(new UriPathBuilder(requestUri, queryParameters).Path, content, cancellationToken)
						.ConfigureAwait(false);
			}
		}
	}
}
