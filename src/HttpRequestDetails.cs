/*
 * Captures the target address, path, headers and payload of an outgoing request; the internal
 * constructor fills these from an HttpClient's base address and default headers.
 */
using System.Net.Http.Headers;

namespace Dallatix.Commons.HttpUtilities;

public class HttpRequestDetails
{
    public HttpRequestDetails()
    {
    }

    internal HttpRequestDetails(HttpClient client, string path, object? content = null)
    {
        if (client == null)
        {
            throw new ArgumentNullException(nameof(client));
        }

        BaseAddress = client.BaseAddress;
        Path = path;
        // Stores a reference to the client's own header collection, not a copy.
        Headers = client.DefaultRequestHeaders;
        Content = content;
    }

    public Uri? BaseAddress { get; set; }
    public string? Path { get; set; }
    public HttpRequestHeaders? Headers { get; set; }
    public object? Content { get; set; }
}
