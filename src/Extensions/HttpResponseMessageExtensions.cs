/*
 * Turns an HttpResponseMessage into an HttpResponseDetails that carries either the body or a
 * ServiceError; the body can be ignored, read as bytes, read as a string or deserialized from
 * JSON. Each public reader checks its argument synchronously and then runs a local async function,
 * so a null response throws at the call instead of inside the returned task. Non-success responses
 * go through GetErrorAsync, which uses the internal HttpContent.ReadAsJsonAsync to try parsing the
 * body as a ServiceError before falling back to raw text.
 */
using System.Text.Json;

namespace Dallatix.Commons.HttpUtilities.Extensions;

public static class HttpResponseMessageExtensions
{
    /// <summary>
    /// Reads the body only on a non-success status, to build the error. A success response gives no
    /// content and no error.
    /// </summary>
    public static Task<HttpResponseDetails> ReadIgnoreContentAsync(
        this HttpResponseMessage responseMessage,
        CancellationToken cancellationToken = default)
    {
        if (responseMessage == null) throw new ArgumentNullException(nameof(responseMessage));

        return ReadIgnoreContentInternalAsync();

        async Task<HttpResponseDetails> ReadIgnoreContentInternalAsync()
        {
            ServiceError? error = null;

            if (!responseMessage.IsSuccessStatusCode)
            {
                error = await GetErrorAsync(responseMessage, cancellationToken)
                    .ConfigureAwait(false);
            }

            return new HttpResponseDetails(responseMessage, error);
        }
    }

    public static Task<HttpResponseDetails<byte[]>> ReadAsByteArrayAsync(
        this HttpResponseMessage responseMessage,
        CancellationToken cancellationToken = default)
    {
        if (responseMessage == null) throw new ArgumentNullException(nameof(responseMessage));

        return ReadAsByteArrayInternalAsync();

        async Task<HttpResponseDetails<byte[]>> ReadAsByteArrayInternalAsync()
        {
            byte[]? content = null;
            ServiceError? error = null;

            // A success status with null Content is treated as a failure, so GetErrorAsync reports
            // the no-content error instead of returning null content.
            if (responseMessage.IsSuccessStatusCode && responseMessage.Content != null)
            {
                content = await responseMessage.Content.ReadAsByteArrayAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                error = await GetErrorAsync(responseMessage, cancellationToken)
                    .ConfigureAwait(false);
            }

            return new HttpResponseDetails<byte[]>(responseMessage, content, error);
        }
    }

    public static Task<HttpResponseDetails<string>> ReadAsStringAsync(
        this HttpResponseMessage responseMessage,
        CancellationToken cancellationToken = default)
    {
        if (responseMessage == null) throw new ArgumentNullException(nameof(responseMessage));

        return ReadAsStringInternalAsync();

        async Task<HttpResponseDetails<string>> ReadAsStringInternalAsync()
        {
            string? content = null;
            ServiceError? error = null;

            if (responseMessage.IsSuccessStatusCode && responseMessage.Content != null)
            {
                content = await responseMessage.Content.ReadAsStringAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
            else
            {
                error = await GetErrorAsync(responseMessage, cancellationToken)
                    .ConfigureAwait(false);
            }

            return new HttpResponseDetails<string>(responseMessage, content, error);
        }
    }

    public static Task<HttpResponseDetails<T>> ReadAsJsonAsync<T>(
        this HttpResponseMessage responseMessage,
        JsonSerializerOptions? jsonSerializerSettings = null,
        CancellationToken cancellationToken = default)
    {
        if (responseMessage == null) throw new ArgumentNullException(nameof(responseMessage));

        return ReadAsJsonInternalAsync();

        async Task<HttpResponseDetails<T>> ReadAsJsonInternalAsync()
        {
            T? content = default;
            ServiceError? error = null;

            if (responseMessage.IsSuccessStatusCode && responseMessage.Content != null)
            {
                (var success, var subject, ServiceError? serviceError) = await responseMessage.Content
                    .ReadAsJsonAsync<T>(jsonSerializerSettings, cancellationToken)
                    .ConfigureAwait(false);

                // A body that fails to deserialize becomes the JSON-deserialize ServiceError
                // holding the raw text, even though the status was a success. A JSON literal null
                // deserializes successfully and leaves content at default.
                if (success)
                    content = subject;
                else
                    error = serviceError!;
            }
            else
            {
                error = await GetErrorAsync(responseMessage, cancellationToken)
                    .ConfigureAwait(false);
            }

            return new HttpResponseDetails<T>(responseMessage, content, error);
        }
    }

    /// <summary>
    /// Uses a ServiceError parsed from the body only when its Code is not empty. If parsing fails,
    /// or succeeds with a blank or missing Code, it falls back to the unknown code with the raw
    /// body as Message. Null Content gives the fixed no-content error.
    /// </summary>
    private static async Task<ServiceError> GetErrorAsync(
        HttpResponseMessage responseMessage,
        CancellationToken cancellationToken = default)
    {
        if (responseMessage.Content != null)
        {
            (var success, var error, _) = await responseMessage.Content
                .ReadAsJsonAsync<ServiceError>(cancellationToken: cancellationToken)
                .ConfigureAwait(false);

            if (success)
            {
                if (!string.IsNullOrEmpty(error?.Code)) return error!;
            }

            var content = await responseMessage.Content.ReadAsStringAsync(cancellationToken)
                .ConfigureAwait(false);
            return new ServiceError
            {
                Code = ServiceError.UNKNOWN_ERROR_CODE,
                Message = content ?? string.Empty,
            };
        }

        return new ServiceError
        {
            Code = ServiceError.NO_CONTENT_ERROR_CODE,
            Message = ServiceError.NO_CONTENT_ERROR_MESSAGE,
        };
    }

    /// <summary>
    /// Returns a tuple instead of throwing: (true, value, null) on success, or (false, default,
    /// error), where the error holds the raw body text and the caught exception.
    /// </summary>
    internal static async Task<(bool Success, T? Content, ServiceError? ServiceError)> ReadAsJsonAsync<T>(
        this HttpContent content,
        JsonSerializerOptions? jsonSerializerSettings = null,
        CancellationToken cancellationToken = default)
    {
        try
        {
            // Buffering lets the body be read again after the stream is used up, which the catch
            // block and the string fallback in GetErrorAsync depend on.
            await content.LoadIntoBufferAsync()
                .ConfigureAwait(false);
            Stream stream = await content.ReadAsStreamAsync(cancellationToken)
                .ConfigureAwait(false);
            await using (stream.ConfigureAwait(false))
            {
                // A null jsonSerializerSettings falls back to the shared
                // JsonSerializerSettings.Default.
                var typedContent = await JsonSerializer.DeserializeAsync<T>(
                        stream,
                        jsonSerializerSettings ?? JsonSerializerSettings.Default,
                        cancellationToken)
                    .ConfigureAwait(false);

                return (true, typedContent!, null);
            }
        }
        catch (Exception e)
        {
            // Any exception from buffering, reading or deserializing is caught here, and the body
            // is then read again as text for the error message.
            string errorContent =
                await content.ReadAsStringAsync(cancellationToken)
                    .ConfigureAwait(false);
            return (false, default, new ServiceError
            {
                Code = ServiceError.JSON_DESERIALIZE_ERROR_CODE,
                Message = errorContent,
                Exception = e,
            });
        }
    }
}
