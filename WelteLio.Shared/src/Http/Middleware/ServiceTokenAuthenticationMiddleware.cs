using System.Security.Claims;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Http.Middleware;

// Reads Sentinel's ServiceToken off the Authorization header and admits or refuses the request (ADR-004).
// Anyone with Sentinel's public key can verify a token that isn't theirs — by design, that's what lets
// gRPC and plain HTTP services check each other's — but a token isn't yours *here* unless this service
// is the one it was issued for, so the validator is given this service's id too.
// Extracted into its own seam (rather than left inline in Program.cs) so it can be unit-tested without
// standing up a whole TLS Kestrel pipeline to exercise what's ultimately a few lines of request handling.
public class ServiceTokenAuthenticationMiddleware
{
    private const string BearerPrefix = "Bearer ";
    private const string HealthPath = "/health";

    private readonly RequestDelegate next;
    private readonly ISentinelJwtValidator jwtValidator;
    private readonly ISentinelRegistrationService? sentinelRegistrationService;
    private readonly ILogger<ServiceTokenAuthenticationMiddleware>? logger;

    public ServiceTokenAuthenticationMiddleware(RequestDelegate next, ISentinelJwtValidator jwtValidator, ISentinelRegistrationService? sentinelRegistrationService = null, ILogger<ServiceTokenAuthenticationMiddleware>? logger = null)
    {
        this.next = next;
        this.jwtValidator = jwtValidator;
        this.sentinelRegistrationService = sentinelRegistrationService;
        this.logger = logger;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        // Only the exact path /health skips authentication, compared case-insensitively;
        // /health/ready still needs a token.
        if (context.Request.Path.Value?.Equals(HealthPath, StringComparison.OrdinalIgnoreCase) == true)
        {
            await next(context);
            return;
        }

        var token = ExtractToken(context);
        var expectedServiceId = sentinelRegistrationService?.ServiceId;
        // The token is null when the header is missing or isn't Bearer, and the validator decides
        // what that means.
        var principal = jwtValidator.Validate(token, expectedServiceId);
        if (principal is null)
        {
            logger?.LogDebug("Rejected HTTP request to {Path}: missing or invalid ServiceToken", context.Request.Path);
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsync("Unauthorized: invalid or expired ServiceToken");
            return;
        }

        // When this service's own type isn't known, the role check is skipped.
        var role = sentinelRegistrationService?.OwnServiceType;
        // A token without a role claim passes null to MayCall.
        if (role is not null && !CallTable.MayCall(principal.FindFirst("role")?.Value, role.Value.ToString()))
        {
            logger?.LogWarning("Refused a ServiceToken of role {Role} on {Path}: that role doesn't call {ServiceType}", principal.FindFirst("role")?.Value ?? "<none>", context.Request.Path, role.Value);
            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            await context.Response.WriteAsync("Forbidden: this service doesn't take calls from that role");
            return;
        }

        // The checks run in this order: a bad token gives 401, a disallowed role gives 403, a
        // certificate mismatch gives 401.
        if (!CertificateBinding.Accepts(principal, context.Connection.ClientCertificate, out var failure))
        {
            // A token bound to a different certificate than this connection's — replayed onto the
            // wrong key (ADR-004).
            logger?.LogWarning("Refused the ServiceToken of {Caller} on {Path}: {Failure}", principal.FindFirst("sub")?.Value, context.Request.Path, failure);
            context.Response.StatusCode = StatusCodes.Status401Unauthorized;
            await context.Response.WriteAsync("Unauthorized: the ServiceToken isn't for this connection's certificate");
            return;
        }

        // User is set only after all three checks pass.
        context.User = principal;
        await next(context);
    }

    private static string? ExtractToken(HttpContext context)
    {
        // Only the first Authorization value is looked at.
        var header = context.Request.Headers.Authorization.FirstOrDefault();
        if (string.IsNullOrEmpty(header) || !header.StartsWith(BearerPrefix, StringComparison.OrdinalIgnoreCase))
            return null;
        // The prefix matches case-insensitively and surrounding spaces are trimmed, so "bearer
        // abc " yields "abc". "Bearer" with no trailing space yields null.
        return header.Substring(BearerPrefix.Length).Trim();
    }
}
