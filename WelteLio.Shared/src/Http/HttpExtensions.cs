using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WelteLio.Shared.Http.Filters;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.Extensions.DependencyInjection;

namespace WelteLio.Shared.Http;

/// <summary>
/// Common HTTP plumbing for a service: security headers with a content security policy, a request size limit, and the
/// registration of the exception filter, Gzip/Brotli response compression, controllers and <see cref="HttpRateLimiting"/>.
/// </summary>
/// <remarks>
/// <para>
/// Brotli is registered <b>before</b> Gzip deliberately: the response-compression middleware negotiates against the client's
/// Accept-Encoding and picks the highest-priority provider the client will accept, so a client that <i>offers</i> br gets it and
/// one that does not still gets gzip.
/// </para>
/// </remarks>
public static class HttpExtensions
{
    public static IApplicationBuilder UseSecurityHeaders(this IApplicationBuilder app, WelteLio.Shared.Configuration.HttpConfiguration configuration)
    {
        // The policy string is built once when the pipeline is set up, so configuration changes
        // after startup do not reach it.
        string contentSecurityPolicy = BuildContentSecurityPolicy(configuration);

        return app.Use(async (context, next) =>
        {
            context.Response.Headers["X-Content-Type-Options"] = "nosniff";
            context.Response.Headers["X-Frame-Options"] = "DENY";
            context.Response.Headers["X-XSS-Protection"] = "1; mode=block";
            context.Response.Headers["Referrer-Policy"] = "no-referrer";
            // 63072000 seconds is 730 days, about two years.
            context.Response.Headers["Strict-Transport-Security"] = "max-age=63072000; includeSubDomains; preload";
            context.Response.Headers["Permissions-Policy"] = "geolocation=(), microphone=(), camera=(), payment=()";

            // Set in OnStarting, just before headers are sent, so this value replaces any
            // Content-Security-Policy set by later middleware or endpoints.
            context.Response.OnStarting(() =>
            {
                context.Response.Headers["Content-Security-Policy"] = contentSecurityPolicy;
                return Task.CompletedTask;
            });

            await next();
        });
    }

    public static IApplicationBuilder UseRequestSizeLimit(this IApplicationBuilder app, long maxRequestBodySize) =>
        app.Use((context, next) =>
        {
            // A request with no Content-Length, such as a chunked one, is held to the limit by the
            // server as its body is read. A length equal to the limit passes. A refused request
            // gets an empty 413 and the rest of the pipeline never runs.
            var sizeFeature = context.Features.Get<IHttpMaxRequestBodySizeFeature>();
            if (sizeFeature is { IsReadOnly: false })
            {
                sizeFeature.MaxRequestBodySize = maxRequestBodySize;
            }
            if (context.Request.ContentLength > maxRequestBodySize)
            {
                context.Response.StatusCode = StatusCodes.Status413RequestEntityTooLarge;
                return Task.CompletedTask;
            }

            return next();
        });

    private static string BuildContentSecurityPolicy(WelteLio.Shared.Configuration.HttpConfiguration configuration)
    {
        // Extra sources follow the base value, separated by spaces. For example, "script-src" with
        // base "'self'" and sources ["a", "b"] gives "script-src 'self' a b". An empty list gives
        // only the base.
        static string Directive(string name, string baseValue, List<string> extraSources) =>
            extraSources.Count == 0
                ? $"{name} {baseValue}"
                : $"{name} {baseValue} {string.Join(' ', extraSources)}";

        string[] directives =
        [
            "default-src 'self'",
            Directive("script-src", "'self'", configuration.ScriptSources),
            Directive("style-src", "'self' 'unsafe-inline'", configuration.StyleSources),
            "img-src 'self' data:",
            Directive("font-src", "'self'", configuration.FontSources),
            Directive("connect-src", "'self'", configuration.ConnectSources),
            "frame-ancestors 'self'",
            "form-action 'self'",
            "base-uri 'self'"
        ];

        return string.Join("; ", directives);
    }

    public static IServiceCollection AddHttpComponents(
        this IServiceCollection services,
        WelteLio.Shared.Configuration.HttpConfiguration configuration,
        IReadOnlyCollection<int>? grpcPorts = null)
    {
        // One instance is both appended to the compressible types and registered as a singleton,
        // so both always use the same media type.
        HttpMediaType mediaType = new();
        services.Configure<Microsoft.AspNetCore.Mvc.MvcOptions>(mvcOptions =>
        {
            // ServiceFilterAttribute resolves the filter from the container per request, which is
            // why HttpExceptionFilter must stay registered below.
            mvcOptions.Filters.Add(new Microsoft.AspNetCore.Mvc.ServiceFilterAttribute(typeof(HttpExceptionFilter)));
        });

        services.AddSingleton<HttpExceptionFilter>();
        services.AddResponseCompression(compressionOptions =>
        {
            compressionOptions.EnableForHttps = true;
            compressionOptions.Providers.Add<BrotliCompressionProvider>();
            compressionOptions.Providers.Add<GzipCompressionProvider>();
            compressionOptions.MimeTypes = ResponseCompressionDefaults.MimeTypes
                .Concat([mediaType.MediaType.ToString()]);
        })
        .AddSingleton(mediaType)
        .AddControllers();

        HttpRateLimiting.AddHttpRateLimiting(services, configuration, grpcPorts);
        return services;
    }
}

/// <summary>
/// Fixed to application/json. Its string form is what response compression matches against.
/// </summary>
public class HttpMediaType : Microsoft.Net.Http.Headers.MediaTypeHeaderValue
{
    public HttpMediaType() : base((Microsoft.Extensions.Primitives.StringSegment)"application/json") { }
}
