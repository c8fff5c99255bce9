/*
 * Holds the outcome of an HTTP call: the status, the raw response message, an optional service
 * error and the request that produced it. Header properties read through to the response message,
 * WithContent copies the fields into a typed instance, GetLogData builds a small dictionary for
 * logging, and disposing releases the response message.
 */
using System.Net;
using System.Net.Http.Headers;

namespace Dallatix.Commons.HttpUtilities;

public class HttpResponseDetails : IDisposable
{
    private bool disposedValue;

    public HttpResponseDetails()
    {
    }

    internal HttpResponseDetails(HttpResponseMessage httpResponseMessage, ServiceError? error = null)
    {
        if (httpResponseMessage == null)
        {
            throw new ArgumentNullException(nameof(httpResponseMessage));
        }

        StatusCode = httpResponseMessage.StatusCode;
        ResponseMessage = httpResponseMessage;
        Error = error;
    }

    public HttpRequestDetails? RequestDetails { get; set; }
    public HttpStatusCode StatusCode { get; set; }
    /// <summary>
    /// Computed from the stored StatusCode rather than from the message, so it also works on
    /// instances built without one; for example 204 passes and 302 fails.
    /// </summary>
    public bool IsSuccessStatusCode => (int)StatusCode >= 200 && (int)StatusCode <= 299; // HttpResponseMessage.IsSuccessStatusCode
    public HttpResponseMessage? ResponseMessage { get; set; }
    public HttpResponseHeaders? Headers => ResponseMessage?.Headers;
    public HttpContentHeaders? ContentHeaders => ResponseMessage?.Content?.Headers;
    public ServiceError? Error { get; set; }

    public void EnsureSuccessStatusCode()
    {
        if (!IsSuccessStatusCode)
        {
            throw new HttpRequestException($"Response status code does not indicate success: {StatusCode}.");
        }
    }

    public HttpResponseDetails<TNewContent> WithContent<TNewContent>(TNewContent newContent)
    {
        // The new instance shares the same ResponseMessage, so disposing either object disposes
        // the message for both.
        return new HttpResponseDetails<TNewContent>
        {
            RequestDetails = RequestDetails,
            StatusCode = StatusCode,
            ResponseMessage = ResponseMessage,
            Error = Error,
            Content = newContent
        };
    }

    public IDictionary<string, object?> GetLogData()
    {
        var data = new Dictionary<string, object?> { ["StatusCode"] = StatusCode, };
        // Error code and message are added only when an error is present.
        if (Error is not null)
        {
            data["ErrorCode"] = Error.Code;
            data["ErrorMessage"] = Error.Message;
        }

        return data;
    }

    protected virtual void Dispose(bool disposing)
    {
        // The flag turns repeated Dispose calls into no-ops.
        if (!disposedValue)
        {
            if (disposing)
            {
                ResponseMessage?.Dispose();
            }

            disposedValue = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
