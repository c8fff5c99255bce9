/*
 * Serializes an object into JSON HttpContent for request bodies.
 */
using System.IO;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;

namespace Dallatix.Commons.HttpUtilities.Extensions;

internal static class ObjectExtensions
{
    private const string APPLICATION_JSON_MIME_TYPE = "application/json";

    /// <summary>
    /// Return content as <see cref="HttpContent"/> with application/json content type
    /// using System.Json serializer settings
    /// </summary>
    public static async Task<HttpContent> AsJsonContentAsync(
        this object body,
        JsonSerializerOptions? jsonSerializerSettings = null,
        CancellationToken cancellationToken = default)
    {
        // A null body gives empty string content, still labeled application/json with UTF-8, not a
        // serialized JSON null.
        if (body != null)
        {
            var stream = new MemoryStream();
            // Passing the runtime type serializes the properties of the concrete object.
            await JsonSerializer.SerializeAsync(
                    stream,
                    body,
                    body.GetType(),
                    jsonSerializerSettings ?? JsonSerializerSettings.Default,
                    cancellationToken)
                .ConfigureAwait(false);
            // The stream is rewound after writing; if it were left at its end, StreamContent would
            // send an empty body.
            stream.Position = 0;
            // The StreamContent takes over the memory stream, which is released when the content
            // is disposed.
            return new StreamContent(stream)
            {
                Headers =
                {
                    ContentType = new MediaTypeHeaderValue(APPLICATION_JSON_MIME_TYPE),
                },
            };
        }
        else
        {
            return new StringContent(
                string.Empty,
                Encoding.UTF8,
                APPLICATION_JSON_MIME_TYPE);
        }
    }
}
