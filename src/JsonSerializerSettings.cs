/*
 * Shared JSON options that match property names regardless of letter case.
 */
using System.Text.Json;

namespace Dallatix.Commons.HttpUtilities;

internal static class JsonSerializerSettings
{
    internal static JsonSerializerOptions Default { get; } = new() { PropertyNameCaseInsensitive = true };
}
