/*
 * Describes an error reported for a service call as a code and a message, with an optional
 * exception that is left out of JSON serialization.
 */
using System.Text.Json.Serialization;

namespace Dallatix.Commons.HttpUtilities;

public class ServiceError
{
    public const string UNKNOWN_ERROR_CODE = "UNKNOWN_ERROR";
    public const string NO_CONTENT_ERROR_CODE = "NO_CONTENT";
    public const string NO_CONTENT_ERROR_MESSAGE = "No content in HTTP response";
    public const string JSON_DESERIALIZE_ERROR_CODE = "JSON_DESERIALIZE_EXCEPTION";

    /// <summary>
    /// Both start as empty strings rather than null.
    /// </summary>
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;

    public ServiceError()
    {
    }

    public ServiceError(string code, string message)
    {
        Code = code;
        Message = message;
    }

    [JsonIgnore]
    public Exception? Exception { get; set; }
}
