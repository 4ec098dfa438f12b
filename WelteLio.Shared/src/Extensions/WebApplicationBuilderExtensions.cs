using System;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Bellemex.Toolbox;
using Bellemex.Toolbox.Services;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Extensions;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Rest;
using WelteLio.Shared.Grpc;

namespace WelteLio.Shared.Extensions
{
    /// <summary>
    /// Extension methods for WebApplicationBuilder to simplify Kestrel configuration
    /// </summary>
    public static class WebApplicationBuilderExtensions
    {
        public const string DefaultCertificatePath = "/home/appuser/Downloads/service.example-certs/service.example.fullchain.pem";
        public const string DefaultCertificateKeyPath = "/home/appuser/Downloads/service.example-certs/service.example.key.pem";

        /// <summary>
        /// Validates that Sentinel configuration is present and valid
        /// </summary>
        /// <param name="configuration">Configuration to validate</param>
        /// <param name="customMessage">Custom error message for missing configuration</param>
        /// <exception cref="Exception">Thrown if Sentinel configuration is missing or invalid</exception>
        public static void ValidateSentinelConfiguration(this TalaryonConfiguration configuration, string? customMessage = null)
        {
            // All three fields are checked in order and the first missing one throws; an empty
            // string passes the URL and token checks, because only null is rejected.
            var config = configuration.Get<SentinelConfiguration>();
            // For example, customMessage "Startup" yields "Startup: Sentinel URL configuration is
            // missing"; a null or empty customMessage adds no prefix.
            var errorPrefix = string.IsNullOrEmpty(customMessage) ? string.Empty : $"{customMessage}: ";

            if (config.SentinelUrl == null)
                throw new Exception($"{errorPrefix}Sentinel URL configuration is missing");

            if (config.SentinelToken == null)
                throw new Exception($"{errorPrefix}Sentinel token configuration is missing");

            if (config.SentinelEndpoint == null || !IPEndPoint.TryParse(config.SentinelEndpoint, out _))
                throw new Exception($"{errorPrefix}Invalid Sentinel endpoint configuration");
        }

        /// <summary>
        /// Gets and validates the Sentinel endpoint from configuration
        /// </summary>
        /// <param name="configuration">Configuration to get endpoint from</param>
        /// <param name="customMessage">Custom error message</param>
        /// <returns>Validated IPEndPoint</returns>
        /// <exception cref="Exception">Thrown if endpoint is invalid</exception>
        public static IPEndPoint GetSentinelEndpoint(this TalaryonConfiguration configuration, string? customMessage = null)
        {
            var config = configuration.Get<SentinelConfiguration>();
            var errorPrefix = string.IsNullOrEmpty(customMessage) ? string.Empty : $"{customMessage}: ";

            if (config.SentinelUrl == null)
                throw new Exception($"{errorPrefix}Sentinel URL configuration is missing");

            if (config.SentinelToken == null)
                throw new Exception($"{errorPrefix}Sentinel token configuration is missing");

            // This repeats the checks in ValidateSentinelConfiguration so that it can return a
            // parsed endpoint; sentinelEndpoint is assigned only when TryParse succeeds, and
            // otherwise the method throws before the return.
            if (config.SentinelEndpoint == null || !IPEndPoint.TryParse(config.SentinelEndpoint, out var sentinelEndpoint))
                throw new Exception($"{errorPrefix}Invalid Sentinel endpoint configuration");

            return sentinelEndpoint;
        }

        /// <summary>
        /// Configures Kestrel to use HTTPS on the given port
        /// </summary>
        /// <param name="builder">WebApplicationBuilder to configure</param>
        /// <param name="port">Port to listen on</param>
        /// <param name="certificatePath">Path to certificate file (optional, uses config or defaults)</param>
        /// <param name="certificateKeyPath">Path to private key file (optional, uses config or defaults)</param>
        /// <returns>WebApplicationBuilder for chaining</returns>
        public static WebApplicationBuilder ConfigureKestrelHttps(
            this WebApplicationBuilder builder,
            int port,
            string? certificatePath = null,
            string? certificateKeyPath = null)
        {
            // BuildServiceProvider builds a second container from the registrations made so far,
            // so BellemexConfiguration must already be registered (SetupApiService does this
            // first) or GetRequiredService throws; singletons created here are not shared with the
            // app's own container.
            var configuration = builder.Services.BuildServiceProvider().GetRequiredService<TalaryonConfiguration>();
            var globalConfig = configuration.Get<GlobalConfiguration>();
            // Path precedence is the explicit argument, then the global configuration, then the
            // built-in default; a null at each level falls through to the next.
            var finalCertPath = certificatePath ?? globalConfig.CertificatePath ?? DefaultCertificatePath;
            var finalKeyPath = certificateKeyPath ?? globalConfig.CertificateKey ?? DefaultCertificateKeyPath;

            // The certificate is loaded once, before Kestrel is configured, so a missing or
            // unreadable file fails here at setup rather than when the first connection arrives.
            var cert = CertificateBuilder
                .LoadFrom(finalCertPath)
                .WithKey(finalKeyPath)
                .Build();

            builder.WebHost.ConfigureKestrel(options =>
            {
                options.ListenAnyIP(port, listenOptions =>
                {
                    // HTTP/2 is kept enabled alongside HTTP/1.1 because gRPC clients need HTTP/2;
                    // over TLS the protocol is chosen per connection by ALPN.
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2;
                    listenOptions.UseHttps(cert);
                });
            });

            return builder;
        }

        /// <summary>
        /// Configures Kestrel to listen on both main API port and Sentinel endpoint port
        /// </summary>
        /// <param name="builder">WebApplicationBuilder to configure</param>
        /// <param name="mainPort">Main API port</param>
        /// <param name="sentinelEndpoint">Sentinel endpoint</param>
        /// <param name="certificatePath">Path to certificate file (optional)</param>
        /// <param name="certificateKeyPath">Path to private key file (optional)</param>
        /// <returns>WebApplicationBuilder for chaining</returns>
        public static WebApplicationBuilder ConfigureKestrelDualEndpoint(
            this WebApplicationBuilder builder,
            int mainPort,
            IPEndPoint sentinelEndpoint,
            string? certificatePath = null,
            string? certificateKeyPath = null)
        {
            // Same second-container lookup as ConfigureKestrelHttps; the configuration service
            // must be registered before this call.
            var configuration = builder.Services.BuildServiceProvider().GetRequiredService<TalaryonConfiguration>();
            var globalConfig = configuration.Get<GlobalConfiguration>();
            var finalCertPath = certificatePath ?? globalConfig.CertificatePath ?? DefaultCertificatePath;
            var finalKeyPath = certificateKeyPath ?? globalConfig.CertificateKey ?? DefaultCertificateKeyPath;

            var cert = CertificateBuilder
                .LoadFrom(finalCertPath)
                .WithKey(finalKeyPath)
                .Build();

            // Both listeners share one certificate; if mainPort equals the port of
            // sentinelEndpoint and the addresses overlap, Kestrel fails to bind at startup.
            builder.WebHost.ConfigureKestrel(options =>
            {
                // Main API endpoint on specified port
                options.ListenAnyIP(mainPort, listenOptions =>
                {
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2;
                    listenOptions.UseHttps(cert);
                });

                // Sentinel endpoint on configured Sentinel port
                options.Listen(sentinelEndpoint, listenOptions =>
                {
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2;
                    listenOptions.UseHttps(cert);
                });
            });

            return builder;
        }

        /// <summary>
        /// Quick Kestrel configuration for simple scenarios
        /// </summary>
        /// <param name="builder">WebApplicationBuilder to configure</param>
        /// <param name="port">Port to listen on</param>
        /// <param name="useHttps">Whether to use HTTPS (default: true)</param>
        /// <param name="certificatePath">Path to certificate file (optional, uses config or defaults)</param>
        /// <param name="certificateKeyPath">Path to private key file (optional, uses config or defaults)</param>
        /// <returns>WebApplicationBuilder for chaining</returns>
        public static WebApplicationBuilder ConfigureKestrelSimple(
            this WebApplicationBuilder builder,
            int port,
            bool useHttps = true,
            string? certificatePath = null,
            string? certificateKeyPath = null)
        {
            var configuration = builder.Services.BuildServiceProvider().GetRequiredService<TalaryonConfiguration>();
            var globalConf = configuration.Get<GlobalConfiguration>();

            // The certificate paths are resolved and the files loaded inside the listen callback,
            // and only when useHttps is true, so plain HTTP never touches the certificate files.
            builder.WebHost.ConfigureKestrel(options =>
            {
                options.ListenAnyIP(port, listenOptions =>
                {
                    listenOptions.Protocols = HttpProtocols.Http1AndHttp2;

                    if (useHttps)
                    {
                        var certPath = certificatePath ?? globalConf.CertificatePath ?? DefaultCertificatePath;
                        var keyPath = certificateKeyPath ?? globalConf.CertificateKey ?? DefaultCertificateKeyPath;

                        var cert = CertificateBuilder
                            .LoadFrom(certPath)
                            .WithKey(keyPath)
                            .Build();

                        listenOptions.UseHttps(cert);
                    }
                });
            });

            return builder;
        }

        /// <summary>
        /// Sets up all required services for a WelteLio API service that needs Sentinel capabilities
        /// This is the unified method that handles configuration, logging, and service setup
        /// </summary>
        /// <param name="builder">WebApplicationBuilder to configure</param>
        /// <param name="configuration">BellemexConfiguration instance</param>
        /// <param name="serviceType">Type of service to register with Sentinel</param>
        /// <param name="serviceName">Service name (defaults to machine name + service type)</param>
        /// <param name="capabilities">Service capabilities (e.g., ["text", "image"] for AI services)</param>
        /// <param name="restApiOptions">REST API hosting options (optional, uses default if null)</param>
        /// <param name="sentinelEndpoint">Specific Sentinel endpoint (optional)</param>
        /// <param name="customMetadata">Additional metadata for service registration</param>
        /// <returns>WebApplicationBuilder for chaining</returns>
        public static WebApplicationBuilder SetupApiService(
            this WebApplicationBuilder builder,
            TalaryonConfiguration configuration,
            ServiceType serviceType,
            string? serviceName = null,
            IReadOnlyList<string>? capabilities = null,
            RestApiHostingOptions? restApiOptions = null,
            IPEndPoint? sentinelEndpoint = null,
            Dictionary<string, string>? customMetadata = null)
        {
            // Add configuration
            builder.Services.AddConfigurationService(configuration);

            // Add console logging
            builder.Logging.AddConsole();

            // Get Sentinel configuration
            var sentinelConfig = configuration.Get<SentinelConfiguration>();

            // Validate Sentinel configuration
            configuration.ValidateSentinelConfiguration();

            // This value is passed through as given and is not checked here; it stays null when
            // the caller supplies none.
            var validatedSentinelEndpoint = sentinelEndpoint;

            // Add REST API components
            restApiOptions ??= new RestApiHostingOptions {IsTokenAuthenticationEnabled = true };
            // When the caller passes no options, the defaults used here have token authentication
            // turned on.
            builder.Services.AddRestApiComponents(restApiOptions);

            // Add Sentinel services
            builder.Services.AddSentinelServices(
                sentinelConfig.SentinelUrl!,
                sentinelConfig.SentinelToken!,
                serviceType,
                serviceName ?? $"{Environment.MachineName}-{serviceType}",
                validatedSentinelEndpoint,
                capabilities,
                customMetadata);

            return builder;
        }

        /// <summary>
        /// Complete setup for a WelteLio service that needs full Sentinel integration
        /// This sets up services and configures Kestrel on the global port and the Sentinel endpoint
        /// </summary>
        /// <param name="builder">WebApplicationBuilder to configure</param>
        /// <param name="configuration">BellemexConfiguration instance</param>
        /// <param name="serviceType">Type of service to register with Sentinel</param>
        /// <param name="serviceName">Service name (defaults to machine name + service type)</param>
        /// <param name="capabilities">Service capabilities</param>
        /// <param name="restApiOptions">REST API hosting options</param>
        /// <param name="customMetadata">Additional metadata for service registration</param>
        /// <returns>WebApplicationBuilder for chaining</returns>
        public static WebApplicationBuilder SetupSentinelService(
            this WebApplicationBuilder builder,
            TalaryonConfiguration configuration,
            ServiceType serviceType,
            string? serviceName = null,
            IReadOnlyList<string>? capabilities = null,
            RestApiHostingOptions? restApiOptions = null,
            Dictionary<string, string>? customMetadata = null)
        {
            // The sentinel endpoint is resolved and validated before any services are registered,
            // so an invalid endpoint throws before the builder is changed.
            var globalConfig = configuration.Get<GlobalConfiguration>();
            var sentinelEndpoint = configuration.GetSentinelEndpoint();

            // SetupApiService runs first because it registers BellemexConfiguration, which
            // ConfigureKestrelDualEndpoint then resolves from the service collection.
            builder.SetupApiService(configuration, serviceType, serviceName, capabilities, restApiOptions, sentinelEndpoint, customMetadata);
            // The main API listens on the global configured port on all interfaces, and the second
            // listener uses the sentinel endpoint.
            builder.ConfigureKestrelDualEndpoint(globalConfig.Port, sentinelEndpoint);

            return builder;
        }
    }
}
