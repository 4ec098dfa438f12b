using System;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Bellemex.Toolbox;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Tasks
{
    /// <summary>
    /// Owns a service's own certificate for its lifetime, re-reading it when the file on disk changes,
    /// so a reissued certificate is picked up without a restart.
    /// Which directory belongs to this service comes from the Sentinel registration record.
    /// </summary>
    internal class InternalCertificateSelector
    {
        private readonly string _storagePath;
        private readonly ISentinelRegistrationService _registrationService;
        private readonly ISelfIssuedCertificateMarker _selfMarker;
        private readonly ILogger _logger;

        private X509Certificate2 _cached;
        private SslStreamCertificateContext _cachedContext;
        private string _cachedCertPath;
        private DateTime _cachedWriteTimeUtc;
        private readonly object _lock = new object();

        public InternalCertificateSelector(
            string storagePath,
            ISentinelRegistrationService registrationService,
            ISelfIssuedCertificateMarker selfMarker,
            ILogger logger)
        {
            _storagePath = storagePath;
            _registrationService = registrationService;
            _selfMarker = selfMarker;
            _logger = logger;
        }

        /// <summary>
        /// Returns this host's currently engaged certificate.
        ///
        /// This reloads from disk whenever the certificate's last-write time has changed. The previous
        /// instance is replaced only once the new one loads cleanly; if loading fails, the last known
        /// good certificate is returned.
        /// </summary>
        public X509Certificate2 GetCurrentCertificate()
        {
            var directory = ServiceCertificateDirectory.Resolve(_registrationService, _selfMarker);
            if (directory == null)
            {
                return null;
            }

            var certPath = Path.Combine(_storagePath, "certs", directory, "cert.crt");
            var keyPath = Path.Combine(_storagePath, "certs", directory, "cert.key");
            // When either file is missing, null is returned even if a certificate is cached.
            if (!File.Exists(certPath) || !File.Exists(keyPath))
            {
                return null;
            }

            lock (_lock)
            {
                var writeTimeUtc = File.GetLastWriteTimeUtc(certPath);
                // The path is compared as well as the write time, because the resolved directory
                // can change between calls and must then be loaded afresh.
                if (_cached != null && _cachedCertPath == certPath && _cachedWriteTimeUtc == writeTimeUtc)
                {
                    return _cached;
                }

                try
                {
                    var reloaded = CertificateBuilder.LoadFrom(certPath).WithKey(keyPath).Build();
                    if (reloaded == null)
                    {
                        // The cached write time is left unchanged, so every later call retries the
                        // load until it succeeds.
                        _logger?.LogWarning("Could not load internal certificate from {CertPath} - keeping the last known good one, if any.", certPath);
                        return _cached;
                    }

                    _logger?.LogInformation(
                        "Loaded certificate for '{DirectoryName}' from {CertPath}, valid until {ExpiresAt}",
                        directory, certPath, reloaded.NotAfter.ToUniversalTime());

                    // The old certificate is replaced only after the new one has loaded, so a
                    // failed reload still leaves a usable certificate in place. It is not disposed:
                    // callers and contexts handed out earlier may still be using it.
                    _cached = reloaded;
                    // The context was built around the previous certificate; the next
                    // GetCurrentContext builds one for the new certificate.
                    _cachedContext = null;
                    _cachedCertPath = certPath;
                    _cachedWriteTimeUtc = writeTimeUtc;
                    return _cached;
                }
                catch (Exception ex)
                {
                    _logger?.LogWarning(ex, "Failed to load internal certificate from {CertPath} - keeping the last known good one, if any.", certPath);
                    return _cached;
                }
            }
        }

        /// <summary>
        /// The chain this service presents - its own certificate followed by the certificates in the
        /// ca.crt file beside it, if that file can be read.
        /// </summary>
        /// <remarks>
        /// Built per certificate and cached alongside it, so the chain file is only read again once
        /// the certificate has been reloaded.
        /// </remarks>
        public SslStreamCertificateContext GetCurrentContext()
        {
            var certificate = GetCurrentCertificate();
            if (certificate == null)
            {
                return null;
            }

            lock (_lock)
            {
                // The context is tied to one certificate instance, so a reload, which always
                // yields a new instance, forces a rebuild here even if this cache was not cleared.
                if (_cachedContext != null && ReferenceEquals(_cachedContext.TargetCertificate, certificate))
                {
                    return _cachedContext;
                }

                var additional = new X509Certificate2Collection();
                // The chain is read from the same directory as the certificate just loaded; a
                // non-null certificate means this path has been set.
                var chainPath = Path.Combine(Path.GetDirectoryName(_cachedCertPath), "ca.crt");
                try
                {
                    if (File.Exists(chainPath))
                    {
                        additional.ImportFromPemFile(chainPath);
                    }
                }
                catch (Exception ex)
                {
                    // A missing or unreadable chain does not stop the service from presenting its
                    // own certificate.
                    _logger?.LogWarning(ex, "Could not read the CA chain at {CaPath}; presenting the certificate alone", chainPath);
                }

                // With offline set, the chain is built only from the certificate and these
                // imported ones, with no network fetches.
                _cachedContext = SslStreamCertificateContext.Create(certificate, additional, offline: true);
                return _cachedContext;
            }
        }

        /// <summary>
        /// Path to the root certificate this host trusts peers against, or null when this service's
        /// directory is unknown or holds no ca.crt.
        /// </summary>
        public string GetCaPath()
        {
            var directory = ServiceCertificateDirectory.Resolve(_registrationService, _selfMarker);
            if (directory == null)
            {
                return null;
            }

            var caPath = Path.Combine(_storagePath, "certs", directory, "ca.crt");
            return File.Exists(caPath) ? caPath : null;
        }
    }
}
