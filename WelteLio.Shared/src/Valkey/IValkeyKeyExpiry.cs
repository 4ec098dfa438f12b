using System;
using System.Threading.Tasks;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// Minimal Valkey command surface required to set a TTL on an existing key.
/// Kept narrow so callers that hold a connection but not a full
/// IDistributedCache can implement it without pulling in the Microsoft.Extensions
/// distributed-cache graph.
/// </summary>
public interface IValkeyKeyExpiry
{
    /// <summary>
    /// Issues <c>EXPIRE key seconds</c> against the server. Returns
    /// <c>true</c> when the key existed and the TTL was applied;
    /// <c>false</c> when the key was missing.
    /// </summary>
    /// <param name="key">Fully-qualified Valkey key (callers include any
    /// instance prefix before invoking this method).</param>
    /// <param name="expiry">Time-to-live to apply to <paramref name="key"/>.</param>
    Task<bool> ExpireAsync(string key, TimeSpan expiry);
}
