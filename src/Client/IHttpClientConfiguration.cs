/*
 * Settings a registered client reads: its base URL and an optional key.
 */
namespace Dallatix.Commons.HttpUtilities.Client;

public interface IHttpClientConfiguration
{
    string BaseUrl { get; }
    string? Key { get; }
}
