/*
 * Keeps an Identity session current using files kept in one directory under the user's profile.
 * EnsureFreshAsync reads the stored expiry and refreshes only once the token is within
 * ExpiryMargin of expiring, while ForceRefreshAsync refreshes without checking. Both go through
 * TryRefreshAsync. It needs a configured authority URL plus refresh-token and client-id files, and
 * takes a cross-process file lock before calling the auth service. It then writes the new access
 * token, the expiry and any rotated refresh token back to disk. Errors during the refresh itself
 * are logged as a warning and reported as false rather than thrown.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.Shared;

namespace WelteLio.CLI.Services;

/// <inheritdoc />
public class IdentitySessionService : IIdentitySessionService
{
    private readonly IIdentityAuthService _authService;
    private readonly ICliConfigService _cliConfigService;

    /// <summary>
    /// How close to expiry a token may be before it is refreshed.
    /// </summary>
    public static readonly TimeSpan ExpiryMargin = TimeSpan.FromMinutes(3);

    private const string WeltelioDir = ".weltelio";

    /// <summary>
    /// Initializes a new instance of the <see cref="IdentitySessionService"/> class.
    /// </summary>
    /// <param name="authService">
    /// The Identity authentication service used to refresh tokens.
    /// </param>
    /// <param name="cliConfigService">
    /// The CLI configuration service holding the Identity authority URL.
    /// </param>
    public IdentitySessionService(IIdentityAuthService authService,
                                  ICliConfigService cliConfigService)
    {
        _authService = authService;
        _cliConfigService = cliConfigService;
    }

    /// <inheritdoc />
    public async Task EnsureFreshAsync(CancellationToken cancellationToken = default)
    {
        var expiresAtFile = GetConfigFilePath("identity-expires-at");

        // With no expiry file there is no session to keep fresh, so nothing is refreshed; content
        // that does not parse as a date is skipped the same way below.
        if (!File.Exists(expiresAtFile))
        {
            return;
        }

        if (!DateTimeOffset.TryParse(await File.ReadAllTextAsync(expiresAtFile, cancellationToken),
                                     out var expiresAt))
        {
            return;
        }

        // Example: with an expiry of 12:00 UTC and the three-minute margin, a call at 11:56
        // returns here, while a call at 11:57 or later goes on to refresh.
        if (DateTimeOffset.UtcNow < expiresAt - ExpiryMargin)
        {
            return;
        }

        await TryRefreshAsync(cancellationToken);
    }

    /// <inheritdoc />
    public Task<bool> ForceRefreshAsync(CancellationToken cancellationToken = default)
    {
        return TryRefreshAsync(cancellationToken);
    }

    private async Task<bool> TryRefreshAsync(CancellationToken cancellationToken)
    {
        var identityUrl = _cliConfigService.Load().IdentityUrl;
        var refreshTokenFile = GetConfigFilePath("identity-refresh-token");
        var clientIdFile = GetConfigFilePath("identity-client-id");
        var lockFile = GetConfigFilePath("identity-refresh.lock");

        // Without a URL, refresh token or client id a refresh cannot be attempted, so this returns
        // false before any lock is taken.
        if (string.IsNullOrWhiteSpace(identityUrl) ||
            !File.Exists(refreshTokenFile) ||
            !File.Exists(clientIdFile))
        {
            return false;
        }

        // The lock is held until the method returns, so CLI processes sharing these files refresh
        // one at a time; a null handle means it was not acquired within ten seconds.
        using var lockHandle =
            await CrossProcessFileLock.TryAcquireAsync(lockFile,
                                                       TimeSpan.FromSeconds(10),
                                                       cancellationToken);

        if (lockHandle == null)
        {
            return false;
        }

        try
        {
            // The files are read only after the lock is held, so a refresh token already rotated
            // by another process is the one sent.
            var clientId = await File.ReadAllTextAsync(clientIdFile, cancellationToken);
            var refreshToken = await File.ReadAllTextAsync(refreshTokenFile, cancellationToken);

            var tokens = await _authService.RefreshAsync(identityUrl,
                                                         clientId,
                                                         refreshToken,
                                                         cancellationToken);

            OwnerOnlyFile.WriteAllText(GetConfigFilePath("identity-access-token"),
                                       tokens.AccessToken!);
            // The expiry is written in the round-trip "O" format, keeping its offset so that the
            // parse in EnsureFreshAsync reads back the same instant.
            await File.WriteAllTextAsync(GetConfigFilePath("identity-expires-at"),
                                         tokens.ExpiresAt.ToString("O"),
                                         cancellationToken);

            // The stored refresh token is replaced only when the server returns a new one;
            // otherwise the existing one is kept for the next refresh.
            if (tokens.RefreshToken != null)
            {
                OwnerOnlyFile.WriteAllText(refreshTokenFile, tokens.RefreshToken);
            }

            return true;
        }
        catch (Exception exception)
        {
            // Every exception here becomes a warning and a false result, including cancellation,
            // so callers never see refresh errors.
            LogMessage.AsWarning($"Failed to refresh the Identity session: {exception.Message}");

            return false;
        }
    }

    private static string GetConfigFilePath(string fileName)
    {
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                            WeltelioDir,
                            fileName);
    }
}
