/*
 * Holds the header names, bearer prefix and path segments that the client registration code writes
 * into each configured HttpClient.
 */
namespace Dallatix.Commons.HttpUtilities.Client;

internal static class Constants
{
    internal const string HTTP_HEADER_FUNCTIONS_KEY = "x-functions-key";
    internal const string HTTP_HEADER_AUTHORIZATION = "Authorization";
    internal const string BEARER_AUTHORIZATION_PREFIX = "Bearer ";
    internal const string HTTP_HEADER_VERSION = "X-Client-Version";
    internal const string AZURE_FUNCTIONS_BASE_PATH = "/api/";
    internal const string EMPTY_PATH = "/";
}
