/*
 * Signs in to the configured Identity server and saves the session as files under ~/.weltelio. It
 * then removes the systemd timer and crontab line used for token refresh before. With
 * --refresh-token it does only that cleanup and returns. The login and all writes happen while
 * holding identity-refresh.lock, and cleanup errors only produce warnings, never a failed command.
 */
using System;
using System.CommandLine;
using System.CommandLine.Invocation;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Extensions.DependencyInjection;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared;
using WelteLio.CLI.Extensions;

namespace WelteLio.CLI.Commands;

public class LoginCommand : BaseCommand
{
    private const string DefaultClientId = "weltelio-cli";
    
    // The CLI renews its token on demand, so the old refresh timer and
    // cron job are cleaned up if an older install left them.
    private const string RefreshTimerName = "weltelio-login-refresh.timer";
    private const string RefreshServiceName = "weltelio-login-refresh.service";
    private const string LegacyCronCommandMarker = "weltelio login --refresh-token";
    
    public LoginCommand() : base("login", "Sign in to a WelteLio Identity server")
    {
        Add(new ClientIdOption());
        Add(new RefreshTokenOption());
    }

    protected override async Task ExecuteAsync()
    {
        var refreshOnly = GetValue<bool, RefreshTokenOption>();

        if (refreshOnly)
        {
            // announce is false here because the next line reports the removal whether or not any
            // unit file was found.
            await RemoveTokenRefreshTimerAsync(announce: false);
            LogMessage.AsInfo("The token refresh timer is no longer used and was removed. The CLI renews its token when a command needs it.");
            return;
        }

        var config = GetRequiredService<ICliConfigService>();
        var identityUrl = config.Load().IdentityUrl;
        
        if (string.IsNullOrWhiteSpace(identityUrl))
        {
            // UserErrorException gives exit code 1; nothing is locked or written before this
            // check.
            throw new UserErrorException("No Identity URL configured - run 'config set --identity-url <url>' first.");
        }
        
        identityUrl = NormalizeUrl(identityUrl);
        var clientId = GetValue<string, ClientIdOption>() ?? DefaultClientId;
        
        var authService = GetRequiredService<IIdentityAuthService>();
        
        // A login replaces the whole stored session: token, refresh token,
        // expiry and client. The whole read-then-write runs under the same
        // lock the refresh path uses, so a refresh in flight can't write
        // back the previous session afterwards.
        var welteLioDir = System.IO.Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".weltelio");
        // The directory must exist before the lock file inside it can be created; CreateDirectory
        // does nothing when it already exists.
        Directory.CreateDirectory(welteLioDir);

        // Waits at most 10 seconds; the using declaration holds the lock until the method returns,
        // so it covers the Identity request, every session file write and the timer cleanup.
        using var lockHandle = await CrossProcessFileLock.TryAcquireAsync(
            System.IO.Path.Combine(welteLioDir, "identity-refresh.lock"),
            TimeSpan.FromSeconds(10),
            CancellationToken.None);

        // Null means the wait timed out; this gives exit code 2, and no session file is touched.
        if (lockHandle is null)
        {
            throw new SystemErrorException(
                "Could not acquire the Identity session lock - another process " +
                "is currently refreshing it. Try again shortly.");
        }

        var tokens = await authService.LoginAsync(identityUrl, clientId, CancellationToken.None);

        await File.WriteAllTextAsync(System.IO.Path.Combine(welteLioDir, "identity-client-id"), clientId);
        // Only the access and refresh tokens go through OwnerOnlyFile; client id, expiry and
        // last-login are written with File.WriteAllTextAsync.
        OwnerOnlyFile.WriteAllText(System.IO.Path.Combine(welteLioDir, "identity-access-token"), tokens.AccessToken);
        // The "O" round-trip format keeps full precision and time-zone information, so the expiry
        // parses back exactly.
        await File.WriteAllTextAsync(
            System.IO.Path.Combine(welteLioDir, "identity-expires-at"),
            tokens.ExpiresAt.ToString("O"));
        await File.WriteAllTextAsync(
            System.IO.Path.Combine(welteLioDir, "identity-last-login"),
            DateTimeOffset.UtcNow.ToString("O"));

        // File.Delete in the else branch treats a missing file as no error, so a grant without a
        // refresh token passes through on a first login.
        var refreshTokenFile = System.IO.Path.Combine(welteLioDir, "identity-refresh-token");

        if (tokens.RefreshToken != null)
        {
            OwnerOnlyFile.WriteAllText(refreshTokenFile, tokens.RefreshToken);
        }
        else
        {
            // No refresh token in this grant;
            // drop any stale one from a previous session.
            File.Delete(refreshTokenFile);
        }

        LogMessage.AsSuccess("Signed in successfully.");

        await RemoveTokenRefreshTimerAsync(announce: true);
    }
    
    /// <summary>
    /// When either unit file exists, disables the timer, deletes both files and reloads systemd;
    /// the cron line is stripped in every case.
    /// </summary>
    private static async Task RemoveTokenRefreshTimerAsync(bool announce)
    {
        try
        {
            var unitDir = System.IO.Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
                ".config", "systemd", "user");
            var timerFilePath = System.IO.Path.Combine(unitDir, RefreshTimerName);
            var serviceFilePath = System.IO.Path.Combine(unitDir, RefreshServiceName);

            if (File.Exists(timerFilePath) || File.Exists(serviceFilePath))
            {
                // Disable runs before the files are deleted and daemon-reload after, so the user's
                // systemd instance forgets the removed units.
                await RunSystemctlUserAsync("disable --now weltelio-login-refresh.timer");
                File.Delete(timerFilePath);
                File.Delete(serviceFilePath);
                await RunSystemctlUserAsync("daemon-reload");

                if (announce)
                {
                    LogMessage.AsInfo($"Removed the old token refresh timer - the CLI renews its token when a command needs it.");
                }
            }

            await RemoveLegacyCronJobAsync();
        }
        catch (Exception ex)
        {
            LogMessage.AsWarning($"Could not remove the old token refresh timer: {ex.Message}");
            LogMessage.AsInfo("To remove it manually, run: systemctl --user disable --now weltelio-login-refresh.timer");
        }
    }

    private static async Task<(int ExitCode, string StandardError)> RunSystemctlUserAsync(string arguments)
    {
        var result = await ProcessRunner.RunAsync("systemctl", "--user " + arguments);
        return (result.ExitCode, result.StandardError);
    }
    
    private static async Task RemoveLegacyCronJobAsync()
    {
        try
        {
            // Pipes the current crontab through grep -vF, dropping lines that contain the marker
            // as a fixed string, and installs what remains.
            await ProcessRunner.RunAsync(
                "/bin/bash",
                $"-c \"crontab -l 2>/dev/null | grep -vF '{LegacyCronCommandMarker}' | crontab - 2>/dev/null\"");
        }
        catch
        {
            // No legacy crontab / no crontab available: nothing to clean up
        }
    }
    
    private static string NormalizeUrl(string url)
    {
        url = url.Trim();
        
        if (!url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) &&
            !url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
        {
            return $"https://{url}";
        }
        
        return url;
    }
}
