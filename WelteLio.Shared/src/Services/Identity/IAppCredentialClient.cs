using WelteLio.Shared.Models.Identity;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// The outcome of asking for an application credential.
///
/// A result rather than an exception, deliberately: "you have no mail account" and "identity is
/// unreachable" are different situations with different remedies (connect an account; try again), and
/// code that catches exceptions cannot tell them apart.
///
/// Distinct from <see cref="AppCredentialResponse"/>: this carries the credential plus, when identity
/// could not answer, an error code and message.
/// </summary>
public sealed record AppCredentialFetch(AppCredentialResponse? Credential, string? Error = null, string? Message = null)
{
    /// <summary>
    /// True once identity has answered at all — whether or not it found a credential for the user.
    /// False means the question went unanswered, which is the difference between "no" and "I can't".
    /// </summary>
    public bool Success => Credential is not null;
}

/// <summary>
/// Fetches the user's own credential for an application.
/// </summary>
public interface IAppCredentialClient
{
    /// <summary>
    /// Returns a result instead of throwing. A non-null Credential means identity answered, so a
    /// "no credential" answer must still come back inside a non-null Credential.
    /// </summary>
    Task<AppCredentialFetch> GetAsync(string app, string userToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports that a credential we were handed was rejected.
    ///
    /// Implementors swallow and log failure rather than throwing, so reporting cannot itself fail a
    /// call that is already failing.
    /// </summary>
    Task ReportRejectedAsync(string app, string userToken, CancellationToken cancellationToken = default);
}

/// <summary>
/// Placeholder client for contexts that do not host an Identity service.
/// </summary>
public class NullAppCredentialClient : IAppCredentialClient
{
    /// <summary>
    /// Always returns no credential with "unavailable". Callers therefore see "cannot answer" (try
    /// again), never "no account" (connect one).
    /// </summary>
    public Task<AppCredentialFetch> GetAsync(string app, string userToken, CancellationToken cancellationToken = default)
        => Task.FromResult(new AppCredentialFetch(
            Credential: null,
            Error: "unavailable",
            Message: "Identity is not available, so the user's own credential cannot be obtained."));

    /// <summary>
    /// Completes at once without doing anything, which keeps the rule that reporting never fails a
    /// call.
    /// </summary>
    public Task ReportRejectedAsync(string app, string userToken, CancellationToken cancellationToken = default) => Task.CompletedTask;
}
