using System.Linq;
using System.Security.Claims;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Identity;

namespace WelteLio.Shared.Grpc;

/// <summary>
/// The outcome of checking a caller's user token.
/// </summary>
/// <param name="Granted">True only when the token was issued for the right service.</param>
/// <param name="User">The user's id (<c>sub</c>), or <c>null</c> when it couldn't be read.</param>
/// <param name="Refusal">What to say back when <paramref name="Granted"/> is false.</param>
public sealed record UserAccessResult(bool Granted, string? User, string? Refusal, ClaimsPrincipal? Principal = null)
{
    /// <summary>
    /// Only a grant carries a principal; a refusal never does.
    /// </summary>
    public static UserAccessResult Grant(string user, ClaimsPrincipal? principal = null)
        => new(true, user, null, principal);

    /// <summary>
    /// A refusal can still name the user when the token validated but a permission was missing.
    /// </summary>
    public static UserAccessResult Refuse(string refusal, string? user = null)
        => new(false, user, refusal, null);
}

/// <summary>
/// Asks Identity who is behind a call a service is about to act on, and holds the
/// caller to the outcome.
///
/// <para><b>Nothing that acts for someone is trusted about who they are.</b> The token
/// is validated against Identity for this service's own type, so a token minted any
/// other way, however plausible its claims, is no grant.</para>
///
/// <para><b>The audience is the point.</b> The audience is what ties a token to the
/// service it was meant for; relying on the user's <i>role</i> alone would only move
/// the trust, not remove it.</para>
/// </summary>
public sealed class UserAccess(IIdentityJwtValidator? validator, string ownType, ILogger? logger = null)
{
    /// <summary>
    /// Used for every refusal that is about the token itself: missing, unvalidatable or no
    /// validator, so these cases look the same to the caller.
    /// </summary>
    public const string DefaultNoUserMessage = "The call is made for a user: it carries no valid user token";

    public string Action { get; init; } = "a call";
    public string NoUserMessage { get; init; } = DefaultNoUserMessage;

    /// <summary>
    /// What a refusal on a <b>permission</b> says, once the user is known to be who
    /// they are but isn't <i>allowed</i> this. Says which permission is missing —
    /// it isn't a secret, and "forbidden" with no reason is something a caller can
    /// only guess from.
    /// </summary>
    public Func<string, string> DeniedMessage { get; init; } =
        permission => $"You do not have the '{permission}' permission";

    /// <summary>
    /// Whether a user token issued to the <i>calling service</i> is also accepted
    /// where the receiving service is expected.
    ///
    /// <para>Off by default: a call that acts for a user needs a token issued
    /// <i>to</i> the receiving service.</para>
    /// </summary>
    public bool AcceptCallersAudience { get; init; }

    /// <summary>
    /// Check a call's user token, out of its request headers.
    ///
    /// <para>The token is read from the <c>x-user-token</c> header.</para>
    /// </summary>
    public Task<UserAccessResult> CheckAsync(Metadata headers, string? callerRole,
        string? permission, CancellationToken cancellationToken = default)
    {
        // Metadata keys are matched case-insensitively and binary entries are skipped, so only a
        // text header counts; the first match wins when there are duplicates.
        var token = headers.FirstOrDefault(h => h.Key.Equals("x-user-token", StringComparison.OrdinalIgnoreCase) && !h.IsBinary)?.Value;
        return CheckTokenAsync(token, callerRole, permission, cancellationToken);
    }

    /// <summary>
    /// Check a bare user token — for an action on a machine that isn't a <c>gRpc</c>
    /// host. Everything <see cref="CheckAsync"/> concludes from a raw token applies
    /// unchanged; only the transport it arrived in differs.
    ///
    /// <para>With no caller role (<c>null</c>) the service-audience fallback cannot
    /// run.</para>
    /// </summary>
    public async Task<UserAccessResult> CheckTokenAsync(string? token, string? callerRole,
        string? permission, CancellationToken cancellationToken = default)
    {
        // A blank token is refused before any validator call.
        if (string.IsNullOrWhiteSpace(token))
            return UserAccessResult.Refuse(NoUserMessage);

        // With no validator nothing can be verified, so every call is refused rather than granted.
        if (validator is null)
        {
            logger?.LogWarning("Refused {Action}: no Identity validator to check the user token with", Action);
            return UserAccessResult.Refuse(NoUserMessage);
        }

        // Null from here covers both a bad token and a token for another audience when the
        // fallback is off or doesn't apply.
        var principal = await ValidateAsync(validator, token, callerRole, cancellationToken);
        if (principal is null)
        {
            logger?.LogWarning("Refused {Action}: the user token didn't validate (caller {Role})",
                Action, callerRole ?? "<none>");
            return UserAccessResult.Refuse(NoUserMessage);
        }

        // Read after validation; it may still be null if the token has no sub claim.
        var user = principal.FindFirst("sub")?.Value;

        // Identity, not the service, is the authority for what a user is allowed.
        // The permissions the token carries, rather than a role, are what is checked here.
        if (permission is not null && !PermissionMatcher.IsGranted(VerifiedUser.PermissionsOf(principal), permission))
        {
            logger?.LogWarning("Refused {Action} of {User}: no {Permission} permission",
                Action, user ?? "<no subject>", permission);
            return UserAccessResult.Refuse(DeniedMessage(permission), user);
        }

        // The null-forgiving operator does not check anything: a validated token with no sub claim
        // is granted with a null user.
        return UserAccessResult.Grant(user!, principal);
    }

    /// <summary>
    /// Validates the token for this service's own type and, only when
    /// <see cref="AcceptCallersAudience"/> is set, falls back to the type of the
    /// calling service named by <paramref name="callerRole"/>.
    /// </summary>
    private async Task<ClaimsPrincipal?> ValidateAsync(IIdentityJwtValidator validator, string token,
        string? callerRole, CancellationToken cancellationToken)
    {
        // The own type is always tried first; the caller's audience is only a fallback.
        var principal = await VerifiedUser.ValidateAsync(validator, token, ownType, cancellationToken);
        if (principal is not null || !AcceptCallersAudience)
            return principal;

        var callerType = CallerType(callerRole);
        return callerType is null ? null : await VerifiedUser.ValidateAsync(validator, token, callerType, cancellationToken);
    }

    /// <summary>
    /// The token to fall back on, or <c>null</c> when the role doesn't name a
    /// service of its own.
    ///
    /// <para>The fallback is refused when it hands back this service's own type:
    /// that is just the same token twice, which the first check has already asked
    /// about.</para>
    /// </summary>
    private string? CallerType(string? role)
    {
        // The "service:" prefix is optional and matched case-insensitively; without it the whole
        // role is taken as the name.
        var caller = role is not null && role.StartsWith("service:", StringComparison.OrdinalIgnoreCase)
            ? role["service:".Length..]
            : role;

        // Letters only, so digits and signs cannot reach the parse; this keeps a numeric string
        // like "3" from turning into an enum value.
        if (string.IsNullOrEmpty(caller) || !caller.All(char.IsLetter))
            return null;
        if (!Enum.TryParse<ServiceType>(caller, ignoreCase: true, out var type))
            return null;
        // If the parsed caller type equals the own type, validation would repeat the first check,
        // so no fallback is returned.
        if (string.Equals(type.ToString(), ownType, StringComparison.OrdinalIgnoreCase))
            return null;

        // The enum's own spelling is returned, not the caller's casing.
        return type.ToString();
    }
}
