using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Exposes the consumer fabric's assigned service identity to contracts that may be constructed
/// without the concrete registration service.
/// </summary>
public interface ISentinelRegistrationService
{
    /// <summary>
    /// Nothing here states the id's format. It is the same id that CertificateBinding compares,
    /// with ordinal case-sensitive matching, against a token's owner.
    /// </summary>
    string ServiceId { get; }

    /// <summary>
    /// The authority this process was GIVEN by its deployment (Sentinel Wave 8), if any. Default
    /// is null rather than an interface change so no embedder is edited.
    /// </summary>
    ServiceType? OwnServiceType => null;

    /// <summary>
    /// Takes a token Sentinel pushes to this service (<c>api/sentinel/callback</c>); a registration
    /// that keeps none refuses it.
    /// </summary>
    Task HandleTokenCallback(TokenCallbackRequest callback)
        => throw new NotSupportedException("This service takes no token callbacks from Sentinel");
}
