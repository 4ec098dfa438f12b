using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.ResponseCompression;
using Microsoft.AspNetCore.Server.Kestrel.Core;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Net.Http.Headers;
using Microsoft.AspNetCore.RateLimiting;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

using Bellemex.Toolbox;
using Bellemex.Toolbox.Tasks;

using WelteLio.Shared.Configuration;
using WelteLio.Shared.Extensions;
using WelteLio.Shared.Http;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Tasks
{
    /// <summary>
    /// Configures the default Kestrel web host (Http protocols, Https).
    /// </summary>
    public class KestrelTasks : ISchedulerTask, ISchedulerBuildTask, ISchedulerRunTask, ISchedulerExitTask
    {
        /// <summary>
        /// Stays null until RunAsync assigns it. Until then, every generated-certificate handshake
        /// fails and AcceptClient refuses every presented client certificate.
        /// </summary>
        private InternalCertificateSelector? _internalCertSelector;

        /// <summary>
        /// Empty defaults let the listener-count checks in RunAsync work even when BuildAsync
        /// assigned nothing.
        /// </summary>
        private IReadOnlyList<IPEndPoint> _httpListeners = Array.Empty<IPEndPoint>();
        private IReadOnlyList<IPEndPoint> _grpcListeners = Array.Empty<IPEndPoint>();
        private IReadOnlyList<IPEndPoint> _httpInternalListeners = Array.Empty<IPEndPoint>();

        public async Task BuildAsync(ITaskScheduler scheduler, WebApplicationBuilder builder)
        {
            var globConf = scheduler.Configuration.Get<GlobalConfiguration>();
            var grpcConf = scheduler.Configuration.Get<GrpcConfiguration>();
            var httpConf = scheduler.Configuration.Get<HttpConfiguration>().WithAppDefaults(builder.Services.AppDefaults());
            var logger = scheduler.GetCurrentLogger<KestrelTasks>();

            // Operator HTTP certificate override (http:cert:path with the key in http:cert:key): terminate the HTTPS listeners with this
            // certificate instead of the issued service certificate. gRPC keeps the issued service certificate.
            X509Certificate2? httpOverrideCertificate = null;
            // Both path and key are needed. With only one of them set, the listeners fall back to
            // the insecure or generated branches below.
            if (!string.IsNullOrEmpty(httpConf.CertificatePath) && !string.IsNullOrEmpty(httpConf.CertificateKey))
            {
                httpOverrideCertificate = CertificateBuilder
                    .LoadFrom(httpConf.CertificatePath)
                    .WithKey(httpConf.CertificateKey)
                    .Build();
                // A failed load is only logged and startup continues. The listeners then behave as
                // if no override were configured.
                if (httpOverrideCertificate is null)
                {
                    logger.LogError("HTTP certificate override (http:cert:path/http:cert:key) configured but could not be loaded.");
                }
                else
                {
                    logger.LogInformation("Using HTTP certificate override from {CertificatePath}", httpConf.CertificatePath);
                }
            }

            _httpListeners = httpConf.Listeners;
            _httpInternalListeners = httpConf.InternalListeners;
            _grpcListeners = grpcConf.Listeners;

            builder.WebHost.ConfigureKestrel(options =>
            {
                options.Limits.MaxRequestBodySize = httpConf.MaxRequestBodySize;

                foreach (var listener in _httpListeners)
                {
                    logger.LogInformation("Using HTTP endpoint: {Endpoint}", listener);
                    options.Listen(listener, listenOptions =>
                    {
                        // HTTP/2 over TLS (ALPN); cleartext Http/1.1 when the listener is configured insecure.
                        listenOptions.Protocols = HttpProtocols.Http1AndHttp2;

                        // The override is checked before IsInsecure, so a listener with a loaded
                        // override certificate always gets TLS.
                        if (httpOverrideCertificate is not null)
                        {
                            // A registered in-process issuer (claimed via the marker) IS this service; it accepts client
                            // certificates optionally by default, but an explicit http:cert:clients wins.
                            bool clientSelf = builder.Services.Any(d => d.ServiceType == typeof(ISelfIssuedCertificateMarker));
                            // Optional applies only when the marker is registered and
                            // http:cert:clients is empty. Otherwise the usual default resolution
                            // applies.
                            ApplyExplicitCertificate(listenOptions, httpOverrideCertificate,
                                clientSelf && string.IsNullOrEmpty(httpConf.ClientCertificates) ? ClientCertificates.Optional : DefaultClientCertificates());
                        }
                        else if (httpConf.IsInsecure)
                        {
                            // Without TLS there is no ALPN to negotiate HTTP/2, so only HTTP/1.1
                            // is offered. The return skips UseHttps entirely.
                            listenOptions.Protocols = HttpProtocols.Http1;
                            return;
                        }
                        else
                        {
                            listenOptions.UseHttps(GeneratedHttpsOptions(DefaultClientCertificates()));
                        }
                    });
                }

                // Internal endpoints: always use the service certificate (independent of CertificatePath/CertificateKey overrides).
                foreach (var internalListener in _httpInternalListeners)
                {
                    logger.LogInformation("Using internal HTTP endpoint: {Endpoint} (client certificates required)", internalListener);
                    options.Listen(internalListener, listenOptions =>
                    {
                        // HTTP/2 negotiated over TLS (ALPN); Http/1.1 fallback.
                        listenOptions.Protocols = HttpProtocols.Http1AndHttp2;
                        // Internal listeners always require a client certificate, whatever
                        // http:cert:clients or the key-store default say.
                        listenOptions.UseHttps(GeneratedHttpsOptions(ClientCertificates.Required));
                    });
                }

                // gRPC endpoints: cleartext (standalone mode) when a static token is configured.
                bool grpcCleartext = !string.IsNullOrEmpty(grpcConf.StaticToken);

                foreach (var listener in _grpcListeners)
                {
                    logger.LogInformation("Using gRPC endpoint: {Endpoint}{Cleartext}", listener, grpcCleartext ? " (cleartext, standalone mode)" : "");
                    options.Listen(listener, listenOptions =>
                    {
                        // A cleartext port is HTTP/2 only, so clients must speak h2c with prior
                        // knowledge.
                        listenOptions.Protocols = GrpcListenerProtocols(grpcCleartext);
                        if (!grpcCleartext)
                        {
                            // gRPC always presents the service certificate; client certificates follow the gRPC configuration.
                            // http:cert:clients is deliberately NOT honoured on the gRPC listener.
                            listenOptions.UseHttps(GeneratedHttpsOptions(grpcConf.ClientCertificateMode));
                        }
                    });
                }
            });

            // HTTP pipeline components (health checks, rate limiting, response compression, security headers). gRPC listeners are
            // excluded from HTTP middleware.
            if (_httpListeners.Count > 0 || _httpInternalListeners.Count > 0)
            {
                // The gRPC ports are passed so the HTTP components can leave those listeners out.
                builder.Services.AddHttpComponents(httpConf, _grpcListeners.Select(listener => listener.Port).ToHashSet());

                // /health (mapped next to the controllers) runs the checks registered here, except the ready-tagged ones.
                builder.Services.AddHealthChecks();
            }

            // Client certificates are validated by the chain rule from the handshake callback.
            TlsHandshakeCallbackOptions GeneratedHttpsOptions(ClientCertificates clients)
            {
                // The selector is consulted on every connection, so each handshake uses the
                // context it holds at that moment rather than one captured at build time.
                return new TlsHandshakeCallbackOptions
                {
                    OnConnection = _ =>
                    {
                        // Before RunAsync, or while the selector has no context, the handshake is
                        // aborted with this exception.
                        var selectorContext = _internalCertSelector?.GetCurrentContext()
                            ?? throw new AuthenticationException("This service has no certificate yet");
                        // Optional also requests a client certificate, which
                        // ClientCertificateRequired set to true does. AcceptClient then lets a
                        // client without one through.
                        var sslOptions = new SslServerAuthenticationOptions
                        {
                            ServerCertificateContext = selectorContext,
                            ApplicationProtocols =
                            [
                                SslApplicationProtocol.Http2, // first: prefer HTTP/2 (gRPC)
                                SslApplicationProtocol.Http11
                            ],
                            ClientCertificateRequired = clients != ClientCertificates.NoCertificate,
                            RemoteCertificateValidationCallback = clients != ClientCertificates.NoCertificate
                                ? (_, certificate, _, _) => AcceptClient(certificate, clients, logger)
                                : null
                        };

                        return ValueTask.FromResult(sslOptions);
                    }
                };
            }

            void ApplyExplicitCertificate(ListenOptions listenOptions, X509Certificate2 certificate, ClientCertificates clients)
            {
                listenOptions.UseHttps(new HttpsConnectionAdapterOptions
                {
                    ServerCertificate = certificate,
                    ClientCertificateMode = clients switch
                    {
                        ClientCertificates.Optional => ClientCertificateMode.AllowCertificate,
                        ClientCertificates.Required => ClientCertificateMode.RequireCertificate,
                        _ => ClientCertificateMode.NoCertificate
                    },
                    ClientCertificateValidation = (certificate, _, _) => AcceptClient(certificate, clients, logger)
                });
            }

            // Resolution order is: explicit http:cert:clients, then the last registered
            // HttpClientCertificatesDefault, then the configured mode.
            ClientCertificates DefaultClientCertificates()
            {
                // Default only — an explicit http:cert:clients wins.
                if (string.IsNullOrEmpty(httpConf.ClientCertificates))
                {
                    // LastOrDefault means a later registration overrides an earlier one.
                    var keyStoreDefault = builder.Services.LastOrDefault(d => d.ServiceType == typeof(HttpClientCertificatesDefault))?.ImplementationInstance as HttpClientCertificatesDefault;
                    if (keyStoreDefault is not null)
                        return keyStoreDefault.Mode;
                }
                return httpConf.ClientCertificateMode;
            }
        }

        /// <summary>
        /// h2c (cleartext HTTP/2) for a cleartext gRPC port; HTTP/1.1 and HTTP/2 otherwise.
        /// </summary>
        public static HttpProtocols GrpcListenerProtocols(bool cleartext) =>
            cleartext ? HttpProtocols.Http2 : HttpProtocols.Http1AndHttp2;

        /// <summary>
        /// The client-certificate chain rule at the TLS handshake: the client certificate must chain to this service's CA copy,
        /// and while this service itself has no CA copy (first boot) no client certificate is accepted.
        /// </summary>
        private bool AcceptClient(X509Certificate? presented, ClientCertificates clients, Microsoft.Extensions.Logging.ILogger logger)
        {
            // Optional and NoCertificate accept a missing certificate. Only Required refuses it.
            if (presented is null)
            {
                // Only Required refuses a client that presents no certificate.
                return clients != ClientCertificates.Required;
            }

            // Chain validation needs an X509Certificate2, so any other certificate type is
            // reloaded from its raw data.
            var client = presented as X509Certificate2
                ?? X509CertificateLoader.LoadCertificate(presented.GetRawCertData());

            // This service's own CA directory.
            var selfDirectory = _internalCertSelector?.GetCaPath();

            // This preset reason is logged only when there is no CA directory. Otherwise
            // ValidateClient's out value replaces it.
            var failure = "this service has no CA copy yet";
            if (selfDirectory is not null && CertificateChainValidator.ValidateClient(client, selfDirectory, out failure))
            {
                return true;
            }

            logger.LogWarning("Refused a client certificate: {Failure}", failure);
            return false;
        }

        public async Task RunAsync(ITaskScheduler scheduler, WebApplication app)
        {
            var globConf = scheduler.Configuration.Get<GlobalConfiguration>();
            var httpConf = scheduler.Configuration.Get<HttpConfiguration>().WithAppDefaults(app.Services.GetService<HttpAppDefaults>());
            var logger = scheduler.GetCurrentLogger<KestrelTasks>();
            // This is built here because the registration service and marker exist only once the
            // app's services are built. It must be assigned before connections arrive.
            _internalCertSelector = new InternalCertificateSelector(
                globConf.StoragePath,
                app.Services.GetService<ISentinelRegistrationService>(),
                app.Services.GetService<ISelfIssuedCertificateMarker>(),
                logger);

            // Only when the service provider has non-grpc endpoints is this min api needed.
            if (_httpListeners.Count > 0 || _httpInternalListeners.Count > 0)
            {
                // Middleware runs in this order, so a request refused by the rate limiter never
                // reaches compression, headers, size limit or controllers.
                app.UseHttpRateLimiting(httpConf);
                app.UseResponseCompression();
                app.UseSecurityHeaders(httpConf);
                app.UseRequestSizeLimit(httpConf.MaxRequestBodySize);
                app.MapControllers();

                // /health: all registered checks except the ready-tagged ones.
                app.MapHealthChecks("/health", new HealthCheckOptions { Predicate = check => !check.Tags.Contains("ready") });
            }
        }

        public async Task ExitAsync(ITaskScheduler scheduler)
        {
        }
    }
}
