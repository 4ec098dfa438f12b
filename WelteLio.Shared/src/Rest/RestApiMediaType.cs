using Microsoft.Net.Http.Headers;

namespace WelteLio.Shared.Rest;

/// <summary>
/// Media type configuration for REST API responses (defaults to application/json)
/// </summary>
public class RestApiMediaType : MediaTypeHeaderValue
{
    /// <summary>
    /// Initializes a new instance with application/json MIME type
    /// </summary>
    public RestApiMediaType() : base("application/json")
    { }
}
