using System.Threading;
using System.Threading.Tasks;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// A hosted service that materializes this service's mTLS client certificate. The host runs
/// <see cref="EnsureCertificateAsync"/> to completion before any background worker performs a
/// consumer Sentinel operation; runtime call-site wrappers remain as defence in depth.
/// The X.509 chain is required during bootstrap, while live clients fail closed without its
/// private key.
/// </summary>
public interface IServiceCertificateManager
{
    /// <summary>
    /// The certificate manager is given the id explicitly, so it must be called with the same id
    /// the registration service reports.
    /// </summary>
    Task EnsureCertificateAsync(string serviceId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Drops a LOCAL certificate known to be stale, so the next issuance runs. Called by the
    /// connection retry when a peer's handshake proves this process's chain invalid.
    /// </summary>
    /// <remarks>Default no-op: hand-rolled fakes predate the method, and "nothing to drop" is the
    /// safe member.</remarks>
    void DiscardIfStale(string serviceId, string host) { }
}
