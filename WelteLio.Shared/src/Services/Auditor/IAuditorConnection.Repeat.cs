namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Resolves and caches the Auditor gRPC target advertised by Sentinel.
/// </summary>
public interface IAuditorConnection
{
    /// <summary>
    /// Gets the cached Auditor target, discovering it from Sentinel when needed.
    /// </summary>
    Task<AuditorTarget> GetTargetAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Clears the cached Auditor registration.
    /// </summary>
    void Invalidate();
}
