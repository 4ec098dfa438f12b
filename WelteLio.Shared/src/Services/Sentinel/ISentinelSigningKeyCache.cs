using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Shared cache of the current and previous Sentinel service-signing public keys.
/// Subscribes to the Sentinel key-distribution push stream and keeps last-known-good
/// keys available until the service is recycled.
/// </summary>
public interface ISentinelSigningKeyCache
{
    /// <summary>
    /// Gets the current cached signing keys, or <see langword="null" /> when no
    /// keys have been distributed yet.
    /// </summary>
    SentinelSigningKeys? Current { get; }

    /// <summary>
    /// Starts the background key-stream subscription task. Returns immediately;
    /// initial keys arrive asynchronously.
    /// </summary>
    Task RefreshAsync(CancellationToken cancellationToken = default);
}
