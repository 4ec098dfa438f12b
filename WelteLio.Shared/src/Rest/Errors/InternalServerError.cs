namespace WelteLio.Shared.Rest.Errors;

/// <summary>
/// Represents an internal server error with HTTP 500 status code.
/// Provides several constructors for different error scenarios.
/// </summary>
public sealed class InternalServerError : RestApiError
{
    /// <summary>
    /// Default constructor with HTTP code 500 and default message "Unknown error occurred"
    /// </summary>
    public InternalServerError() : base(500, "Unknown error occurred")
    { }
    /// <summary>
    /// Constructor that wraps an exception object as InternalServerError
    /// </summary>
    /// <param name="exception">The original exception that caused the error</param>
    public InternalServerError(Exception exception) : base(500, exception)
    { }
    /// <summary>
    /// Constructor that accepts a custom message
    /// </summary>
    /// <param name="message">Custom error message describing the internal server error</param>
    public InternalServerError(string message) : base(500, message)
    { }
}
