namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Whether dynamic OIDC login has been set up, shared between the OIDC registration service (which performs
/// that setup once this app can reach and authenticate to Identity) and the authentication endpoints (which
/// need to know whether to offer a login at all).
/// </summary>
public sealed class OidcLoginState
{
    /// <summary>
    /// Volatile so that request threads see a flag written by the background registration service
    /// without taking a lock.
    /// </summary>
    private volatile bool _isAvailable;

    /// <summary>Whether the OIDC client has been registered and the scheme is using its real configuration.</summary>
    public bool IsAvailable => _isAvailable;

    /// <summary>Why login isn't available, where a reason is known - for example Identity being unreachable
    /// or a public URL having not been configured. Null once available, or before a reason has been recorded.</summary>
    public string? Reason { get; private set; }

    public void MarkAvailable()
    {
        Reason = null;
        _isAvailable = true;
    }

    /// <summary>
    /// Called after every failed attempt, so Reason holds the latest failure.
    /// </summary>
    public void MarkUnavailable(string? reason)
    {
        Reason = reason;
        _isAvailable = false;
    }
}
