/*
 * Rate-limits HTTP requests with a fixed-window limiter per caller. AddHttpRateLimiting registers
 * the limiter and UseHttpRateLimiting adds its middleware; both check the same RateLimitingEnabled
 * flag, so the middleware is added only when its services are registered. For each request,
 * PartitionKey picks the bucket, and a null key sends the request to a partition with no limit.
 * When a request is rejected, the response gets a 429 status and a Retry-After header built from
 * the lease.
 */
namespace WelteLio.Shared.Http;

using System.Globalization;
using System.Net;
using System.Security.Claims;
using System.Threading.RateLimiting;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Primitives;
using WelteLio.Shared.Configuration;

/// <summary>
/// Fixed-window request rate limiting for HTTP. Partitions by authenticated user when there
/// is one, otherwise by caller network address. gRPC requests on the configured gRPC ports and
/// health-check requests bypass the
/// limiter, as do requests outside the configured path prefixes and, when so configured,
/// loopback callers.
/// </summary>
public static class HttpRateLimiting
{
    public static IServiceCollection AddHttpRateLimiting(
        this IServiceCollection services,
        HttpConfiguration configuration,
        IReadOnlyCollection<int>? grpcPorts = null)
    {
        if (!configuration.RateLimitingEnabled)
        {
            return services;
        }

        grpcPorts ??= [];
        // Settings are clamped so zero or negative values still give a working limiter: at least 1
        // second, at least 1 permit, and a queue of 0 or more.
        var window = TimeSpan.FromSeconds(Math.Max(1, configuration.RateLimitWindowSeconds));
        var permitLimit = Math.Max(1, configuration.RateLimit);
        var queueLimit = Math.Max(0, configuration.QueueLimit);

        return services.AddRateLimiter(options =>
        {
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
            options.OnRejected = (context, _) =>
            {
                context.HttpContext.Response.Headers.RetryAfter = RetryAfterSeconds(context.Lease, window);

                return ValueTask.CompletedTask;
            };
            options.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(httpContext =>
            {
                var partitionKey = PartitionKey(httpContext, configuration, grpcPorts);
                // Exempt requests share one no-limit partition under the empty key. Limited keys
                // always start with "user:" or "address:", so they never share that partition.
                return partitionKey is null
                    ? RateLimitPartition.GetNoLimiter(string.Empty)
                    : RateLimitPartition.GetFixedWindowLimiter(partitionKey, _ => new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = permitLimit,
                        Window = window,
                        QueueLimit = queueLimit,
                        QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
                        AutoReplenishment = true,
                    });
            });
        });
    }

    public static IApplicationBuilder UseHttpRateLimiting(
        this IApplicationBuilder app,
        HttpConfiguration configuration) =>
        configuration.RateLimitingEnabled ? app.UseRateLimiter() : app;

    public static string? PartitionKey(
        HttpContext context,
        HttpConfiguration configuration,
        IReadOnlyCollection<int> grpcPorts)
    {
        var request = context.Request;

        var grpcRequest = request.ContentType?.StartsWith(
            "application/grpc",
            StringComparison.OrdinalIgnoreCase) ?? false;
        // Both conditions are needed. A gRPC content type on a non-gRPC port, or plain HTTP on a
        // gRPC port, is still limited.
        if (grpcPorts.Contains(context.Connection.LocalPort) && grpcRequest)
        {
            return null;
        }

        if (request.Path.StartsWithSegments("/health"))
        {
            return null;
        }

        if (configuration.RateLimitPaths.Count > 0
            && !configuration.RateLimitPaths.Any(prefix =>
                request.Path.StartsWithSegments(
                    prefix.StartsWith('/') ? prefix : "/" + prefix,
                    StringComparison.OrdinalIgnoreCase)))
        {
            return null;
        }

        var remoteAddress = context.Connection.RemoteIpAddress;
        if (remoteAddress?.IsIPv4MappedToIPv6 == true)
        {
            remoteAddress = remoteAddress.MapToIPv4();
        }

        if (configuration.RateLimitExemptLoopback
            && remoteAddress is not null
            && IPAddress.IsLoopback(remoteAddress))
        {
            return null;
        }

        if (context.User.Identity?.IsAuthenticated == true)
        {
            // If an authenticated user has no sub, name-identifier or name value, the request
            // falls through to the address key.
            var identity = context.User.FindFirstValue("sub")
                ?? context.User.FindFirstValue(ClaimTypes.NameIdentifier)
                ?? context.User.Identity.Name;
            if (!string.IsNullOrEmpty(identity))
            {
                return $"user:{identity}";
            }
        }

        // Every request with no remote address shares the single "address:unknown" bucket.
        return $"address:{remoteAddress?.ToString() ?? "unknown"}";
    }

    private static string RetryAfterSeconds(RateLimitLease lease, TimeSpan window)
    {
        // Without RetryAfter metadata, clients are told to wait a whole window.
        var retryAfter = lease.TryGetMetadata(MetadataName.RetryAfter, out var delay) ? delay : window;

        // Rounds up and never goes below 1 second, so a 2.3-second delay gives "3" and a
        // 0.2-second delay gives "1".
        return Math.Max(1, (int)Math.Ceiling(retryAfter.TotalSeconds))
            .ToString(CultureInfo.InvariantCulture);
    }
}
