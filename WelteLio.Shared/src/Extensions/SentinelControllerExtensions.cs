/*
 * Maps a POST endpoint at api/sentinel/callback that takes a TokenCallbackRequest from the request
 * body and passes it to the ISentinelRegistrationService. The outcome becomes an HTTP status: 400
 * for a null body, 200 when handling succeeds and 500 when it throws.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Services.Sentinel;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Extensions;

/// <summary>
/// Extension methods for registering Sentinel callback endpoints
/// </summary>
public static class SentinelControllerExtensions
{
    /// <summary>
    /// Registers the Sentinel callback endpoint for receiving token updates
    /// </summary>
    /// <param name="endpoints">The endpoint route builder</param>
    /// <returns>The endpoint route builder for chaining</returns>
    public static IEndpointRouteBuilder MapSentinelCallback(this IEndpointRouteBuilder endpoints)
    {
        // The service and logger factory parameters are resolved from dependency injection for
        // each request, and the callback is bound from the JSON body.
        endpoints.MapPost("api/sentinel/callback", async (
            TokenCallbackRequest callback,
            ISentinelRegistrationService sentinelService,
            ILoggerFactory loggerFactory) =>
        {
            var logger = loggerFactory.CreateLogger("SentinelCallback");
            
            if (callback == null)
            {
                logger.LogWarning("Received null token callback");
                // A null body is rejected before the service is called.
                return Results.BadRequest("Callback request cannot be null");
            }
            
            try
            {
                await sentinelService.HandleTokenCallback(callback);
                logger.LogDebug("Successfully processed token callback for service: {ServiceId}", callback.ServiceId);
                return Results.Ok();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Error processing token callback");
                // The exception message is returned to the caller as the problem detail.
                return Results.Problem(ex.Message, statusCode: 500);
            }
        })
        .WithName("HandleTokenCallback")
        .Produces(200)
        .Produces(400)
        .Produces(500);
        
        return endpoints;
    }
}
