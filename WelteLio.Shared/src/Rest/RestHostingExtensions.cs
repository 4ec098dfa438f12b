using Microsoft.AspNetCore.Authentication.BearerToken;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Net.Http.Headers;
using System.Threading.RateLimiting;
using WelteLio.Shared.Rest.Filters;
using System.Security.Claims;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Rest;

/// <summary>
/// Extension methods for configuring REST API hosting with security policies and middleware
/// </summary>
public static class RestHostingExtensions
{
    /// <summary>
    /// Builds the web application as a REST API with authentication and security headers
    /// </summary>
    /// <param name="applicationBuilder">The web application builder</param>
    /// <param name="options">Configuration options for the REST API</param>
    /// <returns>Configured WebApplication instance</returns>
    public static WebApplication BuildAsRestApi(this WebApplicationBuilder applicationBuilder, RestApiHostingOptions options)
    {
        // Checked again because this method can be called without AddRestApiComponents.
        options.Validate();
        WebApplication app = applicationBuilder.Build();
        app.MapControllers();
        if (options.IsTokenAuthenticationEnabled)
        {
            app.UseAuthentication();
            app.UseAuthorization();
        }
        // This runs after authentication and authorization were added, so those components see
        // each request before the rate limiter, compression, headers and size check.
        app.UseRateLimiter()
           .UseResponseCompression()
           .UseSecurityHeaders()
           .UseRequestSizeLimit(options.MaxRequestBodySize);
        return app;
    }
    /// <summary>
    /// Sets the application so that each response from is sets the security headers
    /// </summary>
    /// <param name="app">WebApplication</param>
    /// <returns>Modified WebApplication with headers</returns>
    private static IApplicationBuilder UseSecurityHeaders(this IApplicationBuilder app)
    {
        // The headers are added before next(), while the response has not started. After the body
        // begins, headers can no longer be changed.
        return app.Use(async (context, next) =>
        {
            // Prevent MIME-sniffing attacks
            context.Response.Headers.Append("X-Content-Type-Options", "nosniff");
            
            // Prevent clickjacking attacks
            context.Response.Headers.Append("X-Frame-Options", "DENY");
            
            // Protect against XSS attacks
            context.Response.Headers.Append("X-XSS-Protection", "1; mode=block");
            
            // Control referrer information
            context.Response.Headers.Append("Referrer-Policy", "no-referrer");

            // RESTRICTIVE Content Security Policy - No inline scripts
            context.Response.Headers.Append("Content-Security-Policy",
                "default-src 'self'; script-src 'self'; style-src 'self' 'unsafe-inline'; img-src 'self' data:; font-src 'self'; connect-src 'self'; frame-ancestors 'none'; form-action 'self'; base-uri 'self'");

            // Strict Transport Security (HSTS) - Force HTTPS in production
            context.Response.Headers.Append("Strict-Transport-Security",
                "max-age=63072000; includeSubDomains; preload");

            // Permissions Policy
            context.Response.Headers.Append("Permissions-Policy",
                "geolocation=(), microphone=(), camera=(), payment=()");

            // Every response gets these headers, including error responses produced further down.
            await next();
        });
    }
    /// <summary>
    /// Sets the application so that each request from a client body <= provided specified max content size (in bytes)
    /// (returns HTTP 413 for payloads that are above the max content size)
    /// </summary>
    /// <param name="app">WebApplication</param>
    /// <param name="maxRequestBodySize">Max size in bytes of request body</param>
    /// <returns>Modified WebApplication with size limit</returns>
    private static IApplicationBuilder UseRequestSizeLimit(this IApplicationBuilder app,long maxRequestBodySize)
    {
        return app.Use(async (context, next) =>
        {
            // Limit request size to prevent DoS attacks
            var sizeFeature = context.Features.Get<IHttpMaxRequestBodySizeFeature>();
            if (sizeFeature is { IsReadOnly: false })
            {
                sizeFeature.MaxRequestBodySize = maxRequestBodySize;
            }
            if (context.Request.ContentLength > maxRequestBodySize)
            {
                // Only the status code is set. Returning without calling next() ends the request
                // with an empty body.
                context.Response.StatusCode = StatusCodes.Status413PayloadTooLarge;
                return;
            }

            await next();
        });
    }
    /// <summary>
    /// Adds REST API hosting components including authentication, rate limiting, and compression
    /// </summary>
    /// <param name="services">Service collection to configure</param>
    /// <param name="options">Configuration options for REST API hosting</param>
    /// <returns>The service collection for fluent chaining</returns>
    public static IServiceCollection AddRestApiComponents(this IServiceCollection services, RestApiHostingOptions options)
    {
        options.Validate();
        //Add rate limiting
        services.AddRateLimiter(rateOptions =>
        {
            // This registers the named policy "fixed". It applies only to endpoints that ask for
            // that policy by name.
            rateOptions.AddFixedWindowLimiter(policyName: "fixed", opt =>
            {
                // Example with the defaults: in each one-minute window, 100 requests are allowed.
                // Requests 101 and 102 wait for the next window, and any beyond that are rejected.
                opt.Window = TimeSpan.FromMinutes(1);
                opt.PermitLimit = options.RateLimit;
                // Queued requests are released in arrival order.
                opt.QueueProcessingOrder = QueueProcessingOrder.OldestFirst;
                opt.QueueLimit = options.QueueLimit;
            });
        });
        //Add authentication
        if (options.IsTokenAuthenticationEnabled)
        {
            // The scheme name must match the authenticationType used for the principal in
            // OnTokenReceived.
            services.AddAuthentication("BearerToken")
                .AddBearerToken(bearerOptions =>
                {
                    // Reading the header in OnMessageReceived lets static tokens be checked by
                    // hash instead of by the built-in token format.
                    bearerOptions.Events = new BearerTokenEvents
                    {
                        OnMessageReceived = context => OnTokenReceived(context, options),
                    };
                    bearerOptions.Validate();
                });

            services.AddAuthorization();
        }
        //Configure global exception handling so all unhandled exceptions are serialized as per application specification
        services.AddSingleton<ApiExceptionFilter>(provider =>
            new ApiExceptionFilter(options.MediaType, provider.GetService<ILogger<ApiExceptionFilter>>()));
        services.Configure<MvcOptions>(mvcOptions =>
        {
            // The filter is resolved from the container, so the singleton registered above with
            // its media type and logger is used for every action.
            mvcOptions.Filters.Add(new ServiceFilterAttribute(typeof(ApiExceptionFilter)));
        });
        //Add controllers and compression to finish up
        services.AddControllers();
        services.AddResponseCompression(compressionOptions =>
        {
            compressionOptions.EnableForHttps = true;
            // Brotli is listed before Gzip, so it is preferred when the client accepts both.
            compressionOptions.Providers.Add<BrotliCompressionProvider>();
            compressionOptions.Providers.Add<GzipCompressionProvider>();
            // The API media type is added to the defaults so JSON replies get compressed.
            compressionOptions.MimeTypes = [
                        ..ResponseCompressionDefaults.MimeTypes,
                        options.MediaType.MediaType.ToString()
                    ];
        });
        return services;
    }
    /// <summary>
    /// Validates incoming bearer tokens by comparing SHA256 hashes
    /// </summary>
    /// <param name="context">Message received context containing request headers</param>
    /// <param name="options">REST API hosting options containing valid token hashes</param>
    /// <returns>Completed task in all cases; the principal is set only if the token is valid</returns>
    private static Task OnTokenReceived(MessageReceivedContext context,RestApiHostingOptions options)
    {
        // Extract token from the authorization header
        var authHeader = context.Request.Headers.Authorization.ToString();
        // A missing header or a different scheme leaves the request unauthenticated instead of
        // failing it here.
        if (string.IsNullOrEmpty(authHeader) || 
            !authHeader.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            return Task.CompletedTask;
        }

        // 7 is the length of "Bearer ". For example, "Bearer abc" is hashed as "abc". Surrounding
        // whitespace is kept, so "Bearer  abc" is hashed as " abc" and will not match.
        var tokenHash = RestApiHostingOptions.ComputeTokenHash(authHeader.Substring(7)); // Skip "Bearer "
        
        // Hash lookup
        if (!options.GetAccessTokenHashes().Contains(tokenHash))
        {
            return Task.CompletedTask;
        }
        
        // Every valid token maps to the same identity, so callers cannot be told apart by their
        // claims.
        var principal = new ClaimsPrincipal(new ClaimsIdentity(
        [
            new Claim(ClaimTypes.NameIdentifier, "ServiceAccount"),
        ],
        authenticationType: "BearerToken"));

        context.Principal = principal;
        // Success stops the handler from parsing the header as its own token format.
        context.Success();
        return Task.CompletedTask;
    }
}
