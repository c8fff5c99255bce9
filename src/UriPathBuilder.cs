/*
 * Appends URL-escaped query parameters to a base path once, at construction, and exposes the
 * result as Path.
 */
using System.Text;

namespace Dallatix.Commons.HttpUtilities;

internal class UriPathBuilder
{
    public UriPathBuilder(string basePath, IEnumerable<KeyValuePair<string, string>>? queryParameters)
    {
        var pathBuilder = new StringBuilder();
        // The first parameter is preceded by '?' and every later one by '&'; for example, base
        // "items" with a=1 and b="x y" gives "items?a=1&b=x%20y".
        var nextSeparator = '?';
        pathBuilder.Append(basePath);
        if (queryParameters is not null)
        {
            foreach (var queryParameter in queryParameters)
            {
                pathBuilder.Append(
                    System.Globalization.CultureInfo.InvariantCulture,
                    $"{nextSeparator}{Uri.EscapeDataString(queryParameter.Key)}={Uri.EscapeDataString(queryParameter.Value)}");
                nextSeparator = '&';
            }
        }

        Path = pathBuilder.ToString();
    }

    public string Path { get; }
}
