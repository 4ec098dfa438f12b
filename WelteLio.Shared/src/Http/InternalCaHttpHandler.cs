using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Services.Sentinel;
using WelteLio.Shared.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Http;

// The client handler for calls between Sentinel-mesh services (ADR-004): validate the server against
// the mesh's internal CA rather than the public one, and present this service's own certificate.
// It's built lazily from the service provider rather than injected, because an `HttpClient` can be
// constructed before the registration that sets the pin is resolved (`ISentinelRegistrationService`
// isn't a singleton), and because the pin keeps changing at runtime (a root rotation, a version
// adoption) while the client stays around.
//
// The server's certificate is checked against the current pin on every connection; the inner handler
// is replaced when our own certificate changes (a renewal), so an HttpClient built before that
// certificate was available doesn't keep a handler frozen on an older answer.
public static class InternalCaHttpHandler
{
    private static long _lastRejectionLogTicks;

    public static HttpMessageHandler Create(IServiceProvider provider, bool failClosed, bool acceptPubliclyTrusted = false)
    {
        return new RenewingHandler(() => CreateInner(provider, failClosed, acceptPubliclyTrusted));
    }

    internal static HttpClientHandler CreateInner(IServiceProvider provider, bool failClosed, bool acceptPubliclyTrusted)
    {
        // The callback resolves the pin from the provider on every connection, so a rotated root
        // is picked up without rebuilding the handler.
        var handler = new HttpClientHandler
        {
            ServerCertificateCustomValidationCallback = (request, certificate, chain, sslPolicyErrors) =>
                Validate(provider, request.RequestUri, certificate, chain, sslPolicyErrors, failClosed, acceptPubliclyTrusted)
        };

        // When there's no own certificate, no client certificate is set and the connection goes
        // out without one.
        var certificate = OwnCertificate.Get(
            provider.GetService<TalaryonConfiguration>()?.Get<GlobalConfiguration>().StoragePath,
            provider.GetService<ISentinelRegistrationService>(),
            provider.GetService<ISelfIssuedCertificateMarker>());
        if (certificate != null)
        {
            handler.ClientCertificateOptions = ClientCertificateOption.Manual;
            handler.ClientCertificates.Add(certificate);
        }
        return handler;
    }

    /// <summary>
    /// This is null for any handler that Create didn't build.
    /// </summary>
    internal static HttpClientHandler InnerOf(HttpMessageHandler handler)
        => (handler as RenewingHandler)?.CurrentHandler;

    // When allowed, a server certificate that is publicly trusted *and* matches the host we connected
    // to is accepted outright. Only the *server's* certificate gets this — this service's own
    // certificate, its identity, is always the one from the mesh's internal CA regardless of this flag.
    internal static bool Validate(IServiceProvider provider, System.Uri? server, X509Certificate2? certificate, X509Chain? chain, System.Net.Security.SslPolicyErrors sslPolicyErrors, bool failClosed, bool acceptPubliclyTrusted)
    {
        // The shortcut runs before any pin check. SslPolicyErrors.None means the platform already
        // accepted both the chain and the host name, so neither the CA file nor the fingerprint is
        // consulted.
        if (acceptPubliclyTrusted && sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
            return true;

        var peer = server?.Host is { Length: > 0 } host ? new PeerExpectation(host) : null;
        var configuration = provider.GetService<TalaryonConfiguration>();

        // A CA file on disk wins over the configured fingerprint. Once it exists, its verdict is
        // final, even when a fingerprint is also set.
        var caPath = ResolveCaPath(provider, configuration);
        if (caPath is not null)
        {
            if (CertificateChainValidator.ValidateAgainstCa(certificate, caPath, peer, out var chainFailure))
                return true;

            LogRejection(provider, chainFailure);
            return false;
        }

        var configured = configuration?.Get<SentinelConfiguration>();
        if (!string.IsNullOrWhiteSpace(configured?.CaFingerprint))
        {
            var chained = new X509Certificate2Collection();
            if (chain is not null)
                foreach (var element in chain.ChainElements)
                    chained.Add(element.Certificate);

            // The chain the server presents may not lead up to the pinned root (e.g. after the CA has
            // rotated): fetch the root from the server and add it before checking again.
            if (CaFingerprint.FindRoot(chained, configured.CaFingerprint) is null && server is not null)
            {
                var fetched = SentinelRootFetcher.Get(new System.Uri(server.GetLeftPart(System.UriPartial.Authority)), configured.CaFingerprint);
                if (fetched is not null)
                    chained.AddRange(fetched);
            }

            // This check is repeated because the fetch may have added nothing, or a root that
            // still doesn't match the pin.
            if (CaFingerprint.FindRoot(chained, configured.CaFingerprint) is null)
            {
                LogRejection(provider, $"the server's certificate doesn't lead to the enrolled root {CaFingerprint.Normalize(configured.CaFingerprint)}");
                return false;
            }
            if (CertificateChainValidator.ValidateAgainstCa(certificate, chained, peer, out var chainFailure))
                return true;

            LogRejection(provider, chainFailure);
            return false;
        }

        // With neither a CA file nor a fingerprint, the connection is accepted only when not
        // fail-closed and AllowUnpinned is true. Missing configuration counts as false.
        return !failClosed && (configured?.AllowUnpinned ?? false);
    }

    // Where Sentinel's CA certificate sits for this service, if it has one and the file's there.
    // Null means there's nothing to pin against — the caller falls back to the fingerprint.
    private static string? ResolveCaPath(IServiceProvider provider, TalaryonConfiguration? configuration)
    {
        var serviceName = ServiceCertificateDirectory.Resolve(
            provider.GetService<ISentinelRegistrationService>(),
            provider.GetService<ISelfIssuedCertificateMarker>());
        if (serviceName is null)
            return null;

        var storagePath = configuration?.Get<GlobalConfiguration>().StoragePath;
        if (string.IsNullOrEmpty(storagePath))
            return null;

        // For example, storage /data and service billing resolve to /data/certs/billing/ca.crt.
        var directory = Path.Combine(storagePath, "certs", serviceName);
        var path = Path.Combine(directory, "ca.crt");

        return File.Exists(path) ? path : null;
    }

    private static void LogRejection(IServiceProvider provider, string? failure)
    {
        // Rejection warnings are throttled to one per 60 seconds across all handlers, because the
        // field is static. A last value of 0 means nothing has been logged yet.
        var now = Environment.TickCount64;
        var last = Interlocked.Read(ref _lastRejectionLogTicks);
        if (now - last < 60_000 && last != 0)
            return;
        Interlocked.Exchange(ref _lastRejectionLogTicks, now);

        var logger = provider.GetService<ILoggerFactory>()?.CreateLogger("WelteLio.Shared.Http.InternalCaHttpHandler");
        logger?.LogWarning(
            "Rejected the certificate of a Sentinel-mesh peer: {Failure}. If the peer is Sentinel, it either presents a certificate that is not signed by the internal CA (and no publicly trusted one for this host name), or its CA has changed (its storage path was not kept?): compare certs/ca/ca.crt on the Sentinel host with this service's copy, and restart this service to pin the new one.",
            failure ?? "unknown reason");
    }

    // Sends requests through an inner handler that's rebuilt when our own client certificate
    // changes (a renewal).
    private sealed class RenewingHandler(Func<HttpClientHandler> create) : HttpMessageHandler
    {
        // Long enough that nothing gets disposed while a request's still going through it (these
        // calls are short), short enough that a replaced certificate isn't held on to for the whole
        // lifetime of the service.
        private static readonly TimeSpan Linger = TimeSpan.FromMinutes(2);

        // How often, at most, the certificates are rebuilt on the way out even when the file store
        // hasn't moved — covers the box where writing the file doesn't bump the generation as well
        // (on top of the certificate watcher, which does).
        private static readonly TimeSpan Recheck = TimeSpan.FromSeconds(5);

        private readonly Func<HttpClientHandler> create = create;
        private readonly object _lock = new();
        private HttpClientHandler? _currentHandler;
        private HttpMessageInvoker? _current;
        private int _generation;
        private long _checkedAt;

        internal HttpClientHandler CurrentHandler
        {
            get { Current(); return _currentHandler!; }
        }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            => Current().SendAsync(request, cancellationToken);

        private HttpMessageInvoker Current()
        {
            lock (_lock)
            {
                var now = Environment.TickCount64;
                // create() runs before Generation is read, so a certificate change noticed while
                // rebuilding can count in this same call. Otherwise, rebuilds happen at most once
                // per Recheck.
                var refreshed = _current == null || now - _checkedAt > Recheck.TotalMilliseconds ? create() : null;
                if (refreshed != null) _checkedAt = now;

                var generation = OwnCertificate.Generation;
                if (_current == null || generation != _generation)
                {
                    var previous = _current;
                    // This reuses the rebuild from above instead of creating twice. Clearing
                    // refreshed stops the line below from disposing the handler now in use.
                    _currentHandler = refreshed ?? create();
                    _current = new HttpMessageInvoker(_currentHandler);
                    refreshed = null;
                    _generation = generation;

                    // The old invoker is disposed after Linger rather than at once, because
                    // requests may still be running through it. It owns its handler, so that goes
                    // too.
                    if (previous != null)
                        Task.Delay(Linger).ContinueWith(_ => previous.Dispose(), TaskScheduler.Default);
                }

                // A rebuild is thrown away when the generation hasn't moved.
                refreshed?.Dispose();
                return _current;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Only the current invoker is disposed here; replaced ones are left to their delayed
            // disposal.
            if (disposing)
                lock (_lock)
                    _current?.Dispose();
            base.Dispose(disposing);
        }
    }
}
