using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using System.Collections.Concurrent;
using System.Text.Json.Serialization;
using WelteLio.Shared.Rest.Errors;

namespace WelteLio.Shared.Rest.Filters;

/// <summary>
/// Global exception filter for API controllers that catches unhandled exceptions,
/// converts them to RestApiError instances, and returns appropriate HTTP error responses.
/// </summary>
public sealed class ApiExceptionFilter : ExceptionFilterAttribute
{
    private readonly RestApiMediaType _mediaType;
    private readonly ILogger<ApiExceptionFilter> _logger;
    /// <summary>
    /// Shared across all filter instances. It maps each JSON name to a property name and is built
    /// once per error type.
    /// </summary>
    private static readonly ConcurrentDictionary<Type, IReadOnlyDictionary<string, string>> _propertyCache = new();

    /// <summary>
    /// Initializes a new instance of the ApiExceptionFilter with the specified media type.
    /// </summary>
    /// <param name="mediaType">The media type used for setting the response content type when handling errors.</param>
    public ApiExceptionFilter(RestApiMediaType mediaType) : this(mediaType, null)
    { }

    /// <summary>
    /// Initializes a new instance of the ApiExceptionFilter with logging support.
    /// </summary>
    /// <param name="mediaType">The media type used for setting the response content type.</param>
    /// <param name="logger">Logger for exception tracking.</param>
    public ApiExceptionFilter(RestApiMediaType mediaType, ILogger<ApiExceptionFilter> logger)
    {
        _mediaType = mediaType;
        _logger = logger;
    }
    /// <summary>
    /// Intercepts exceptions thrown during execution of API endpoints, converts them to
    /// RestApiError instances, and returns appropriate HTTP error responses.
    /// With request ID correlation and structured logging.
    /// </summary>
    /// <param name="context">The exception context containing information about the thrown exception.</param>
    public override void OnException(ExceptionContext context)
    {
        // Exceptions that are not RestApiError become a 500 with the default message; the
        // original exception is only logged.
        var error = context.Exception as RestApiError ?? new InternalServerError();
        
        // Include request ID in logging for correlation
        var requestId = context.HttpContext.TraceIdentifier;
        
        // The logger may be null when the one-argument constructor was used.
        _logger?.LogError(context.Exception,
            "API Error [Request:{RequestId}]: Code={Code}, Message={Message}, ErrorId={ErrorId}",
            requestId, error.Code, error.Message, error.ErrorId);

        var exceptionType = error.GetType();
        // Only public properties with JsonPropertyName are included. This way, base Exception
        // members such as StackTrace never appear in the reply.
        var propertyMap = _propertyCache.GetOrAdd(exceptionType, static type =>
            type.GetProperties(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance)
                .Where(v => v.GetCustomAttributes(typeof(JsonPropertyNameAttribute), true).Length > 0)
                .ToDictionary(v => ((JsonPropertyNameAttribute)v.GetCustomAttributes(typeof(JsonPropertyNameAttribute), true)[0]).Name, v => v.Name));

        var response = new Dictionary<string, object>(propertyMap.Count);
        foreach (var pair in propertyMap)
        {
            var value = exceptionType.GetProperty(pair.Value)?.GetValue(error);
            // Every value is sent as a string, so code 500 becomes "500". A null value stays null.
            response[pair.Key] = value?.ToString();
        }

        context.Result = new ObjectResult(response)
        {
            StatusCode = error.Code,
        };
        // The status is set on the response too, so middleware that reads it before the result
        // executes sees the error code.
        context.HttpContext.Response.StatusCode = error.Code;
        // This is only the media type, without any parameters the header value may carry.
        context.HttpContext.Response.ContentType = _mediaType.MediaType.Value;
    }
}
