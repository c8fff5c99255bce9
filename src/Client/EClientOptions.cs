/*
 * Bit flags that choose the base path and authentication headers for registered clients.
 */
namespace Dallatix.Commons.HttpUtilities.Client;

[Flags]
public enum EClientOptions
{
    None = 0,
    AzureFunction = 1 << 1,
    BearerAuthorizationHeader = 1 << 2,
    AnonymousAzureFunction = 1 << 3,
}
