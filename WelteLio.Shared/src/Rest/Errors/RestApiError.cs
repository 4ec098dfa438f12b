using System.Text.Json.Serialization;

namespace WelteLio.Shared.Rest.Errors;

/// <summary>
/// Base REST API error response containing error code, message, and unique identifier.
/// All API errors should inherit from this class for consistent error response structure.
/// </summary>
public class RestApiError : Exception
{
    /// <summary>
    /// HTTP status code associated with the error (e.g., 400, 404, 500, 502, etc.)
    /// </summary>
    [JsonPropertyName("code")]
    public int Code { get;  }
    /// <summary>
    /// Human-readable error message describing what went wrong
    /// </summary>
    [JsonPropertyName("message")]
    public string Message { get; }
    /// <summary>
    /// Unique identifier (GUID) for tracking this specific error instance in logs
    /// </summary>
    [JsonPropertyName("error_id")]
    public string ErrorId { get;  } = Guid.NewGuid().ToString();
    /// <summary>
    /// UTC timestamp when the error occurred
    /// </summary>
    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get;  } = DateTime.UtcNow;
    public RestApiError(int code, string message) : base(message)
    {
        this.Code = code;
        // Code and Message are stored here so the filter can read them by reflection. The JSON
        // names come from the attributes above.
        this.Message = message;
    }
    /// <summary>
    /// Only the message is kept. The inner exception is not passed to the base class, so it does
    /// not become InnerException.
    /// </summary>
    public RestApiError(int code, Exception e) : this(code, e.Message)
    { }
}
