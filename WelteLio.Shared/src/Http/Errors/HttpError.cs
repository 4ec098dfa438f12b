using System.Text.Json.Serialization;

namespace WelteLio.Shared.Http.Errors;

/// <summary>
/// A well-known error that should be serialized and returned to the API caller
/// </summary>
public class HttpError(int code, string message) : Exception(message)
{
    /// <summary>
    /// Constructor which takes the exception and grabs the message out of it
    /// </summary>
    /// <param name="code">A HTTP status code</param>
    /// <param name="e">An exception to grab the message from</param>
    public HttpError(int code, Exception e) : this(code, e.Message) { }
    
    /// <summary>
    /// A HTTP status code that will be returned to the caller
    /// </summary>
    [JsonPropertyName("code")]
    public int Code { get; } = code;
    
    /// <summary>
    /// A human-readable error message
    /// </summary>
    [JsonPropertyName("message")]
    public new string Message { get; } = message;

    /// <summary>
    /// Unique identifier for this error instance, used for log correlation
    /// </summary>
    [JsonPropertyName("error_id")]
    public string ErrorId { get; } = Guid.NewGuid().ToString();

    /// <summary>
    /// UTC timestamp indicating when the error occurred
    /// </summary>
    [JsonPropertyName("timestamp")]
    public DateTime Timestamp { get; } = DateTime.UtcNow;
}

/// <summary>
/// An error that signals an internal server error
/// </summary>
public sealed class InternalServerError : HttpError
{
    /// <summary>
    /// Constructor which is intended to be used when the error does not have
    /// an assigned message
    /// </summary>
    public InternalServerError() : base(500, "Unknown error occurred") { }

    /// <summary>
    /// Constructor which takes the server error message
    /// </summary>
    /// <param name="message">A human-readable server error message</param>
    public InternalServerError(string message) : base(500, message) { }

    /// <summary>
    /// Constructor which takes an exception and makes an error out of it
    /// </summary>
    /// <param name="exception">The exception that is to be turned into an error</param>
    public InternalServerError(Exception exception) : base(500, exception) { }
}
