/*
 * Adds a typed body to the response details, with checks that pair a 2xx status with a non-null
 * body so callers can rely on Content afterwards.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net.Http.Headers;

namespace Dallatix.Commons.HttpUtilities;

public class HttpResponseDetails<T> : HttpResponseDetails
{
    public HttpResponseDetails()
    {
    }

    internal HttpResponseDetails(HttpResponseMessage httpResponseMessage, T? content, ServiceError? error = null)
    {
        if (httpResponseMessage == null)
        {
            throw new ArgumentNullException(nameof(httpResponseMessage));
        }

        StatusCode = httpResponseMessage.StatusCode;
        ResponseMessage = httpResponseMessage;
        Content = content;
        Error = error;
    }

    public T? Content { get; set; }

    /// <summary>
    /// The attribute lets the compiler treat Content as non-null wherever this returns true.
    /// </summary>
    [MemberNotNullWhen(true, nameof(Content))]
    public bool IsSuccessfulWithContent => IsSuccessStatusCode && Content != null;

    [MemberNotNull(nameof(Content))]
    public void EnsureSuccessfulWithContent()
    {
        // Status is checked first, so a non-2xx response raises the status error even when the
        // content is also null.
        EnsureSuccessStatusCode();
        if (!IsSuccessfulWithContent)
        {
            throw new HttpRequestException(
                $"Response status code indicates success but content was (deserialized as) null: {StatusCode}.");
        }
    }
}
