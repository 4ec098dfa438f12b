using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Http.Errors;

namespace WelteLio.Shared.Http.Filters;

/// <summary>
/// Exception filter for MVC controllers.
/// Maps HTTP error exceptions to the appropriate HTTP status codes and response payloads.
/// Exceptions are logged (with request ID and error ID) when a logger is available, and
/// unknown exceptions return a standard 500 error.
/// </summary>
public sealed class HttpExceptionFilter : ExceptionFilterAttribute
{
    /// <summary>
    /// Selects the content type written on every error response this filter produces.
    /// </summary>
    private readonly HttpMediaType _mediaType;
    private readonly ILogger<HttpExceptionFilter> _logger;

    /// <summary>
    /// Constructor without logger - maintains backward compatibility.
    /// Unknown exceptions are silently converted to 500 responses.
    /// </summary>
    /// <param name="mediaType">The media type of the response payload.</param>
    public HttpExceptionFilter(HttpMediaType mediaType)
        : this(mediaType, null)
    {
    }

    /// <summary>
    /// Constructor with logger - exceptions are logged before being converted to responses.
    /// </summary>
    /// <param name="mediaType">The media type of the response payload.</param>
    /// <param name="logger">The logger used to record exceptions.</param>
    public HttpExceptionFilter(HttpMediaType mediaType, ILogger<HttpExceptionFilter>? logger)
    {
        _mediaType = mediaType;
        _logger = logger!;
    }

    /// <inheritdoc />
    public override void OnException(ExceptionContext context)
    {
        // Model-binding layer errors (body too large, malformed JSON, unreadable content-type).
        // Not an HttpError - they have to reach the client as themselves, or the caller falls
        // into the generic 500 path and a FileNotFoundException looks identical to a
        // RequestBodyTooLargeException.
        if (context.Exception is BadHttpRequestException bhr && !context.HttpContext.Response.HasStarted)
        {
            // A 413 gets its own message and every other binding failure a generic one. The status
            // code is always the exception's own, never rewritten to 500.
            context.Result = new ObjectResult(bhr.StatusCode == (int)HttpStatusCode.RequestEntityTooLarge
                ? "The request is larger than this endpoint takes."
                : "The request couldn't be read.")
            {
                StatusCode = bhr.StatusCode
            };
            // Marking the exception handled stops MVC from rethrowing it after the filter returns.
            context.ExceptionHandled = true;
            return;
        }

        // If the exception is not an HTTP error, return a standard 500 error
        var exception = context.Exception as HttpError
                        ?? new InternalServerError();

        // Log the exception when a logger is available
        if (_logger is not null)
        {
            // TraceIdentifier is the per-request ID, so the log entry can be matched with the
            // server's other records for the same request.
            var requestId = context.HttpContext.TraceIdentifier;
            // Logs the original exception rather than the mapped error, so a non-HttpError keeps
            // its own type and stack trace in the log while the caller only sees the generic 500
            // message.
            _logger.LogError(
                context.Exception,
                "API Error [Request:{RequestId}]: Code={Code}, Message={Message}, ErrorId={ErrorId}",
                requestId,
                exception.Code,
                exception.Message,
                exception.ErrorId);
        }

        // Resolve JSON property names from attributes via cached reflection
        // This ensures filter dictionary keys match the actual JSON serialization
        var propertyMap = _propertyCache.GetOrAdd(exception.GetType(), type =>
            type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(v => v.GetCustomAttributes(typeof(JsonPropertyNameAttribute), inherit: true).Length > 0)
                .ToDictionary(
                    v => ((JsonPropertyNameAttribute)v.GetCustomAttributes(typeof(JsonPropertyNameAttribute), true)[0]).Name,
                    v => v.Name));

        // Keys are the JSON names from the attributes, so the payload matches how HttpError would
        // serialize. Only properties carrying JsonPropertyNameAttribute are included.
        var payload = new Dictionary<string, object?>(propertyMap.Count);
        foreach (var (jsonName, propertyName) in propertyMap)
        {
            var propertyInfo = exception.GetType().GetProperty(propertyName);
            var value = propertyInfo?.GetValue(exception);
            // Every value goes out as its string form, or null when the property is null. For
            // example, a code of 404 is sent as "404".
            payload[jsonName] = value?.ToString();
        }

        context.Result = new ObjectResult(payload)
        {
            StatusCode = exception.Code
        };

        // Sets the status and content type on the response as well as on the result.
        context.HttpContext.Response.StatusCode = exception.Code;
        context.HttpContext.Response.ContentType = _mediaType.MediaType.Value;
    }

    /// <summary>
    /// Cache for JSON property name mappings to avoid repeated reflection per request.
    /// Static because it's safe to share across all filter instances (maps type → property names).
    /// </summary>
    private static readonly ConcurrentDictionary<Type, IReadOnlyDictionary<string, string>> _propertyCache = new();
}
