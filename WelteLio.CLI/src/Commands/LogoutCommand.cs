using System;
using System.CommandLine;
using System.IO;
using System.Threading.Tasks;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands;

public class LogoutCommand : BaseCommand
{
    // Every file the CLI keeps a session in - all removed together
    private static readonly string[] SessionFiles =
    {
        "identity-access-token",
        "identity-refresh-token",
        "identity-expires-at",
        "identity-client-id",
        "identity-last-login"
    };

    public LogoutCommand() : base("logout", "Forget the Identity session")
    {
    }

    protected override async Task ExecuteAsync()
    {
        var welteLioDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            ".weltelio");

        // Any remaining session file means a session exists, even without the access token file.
        if (!Array.Exists(SessionFiles, file => File.Exists(Path.Combine(welteLioDir, file))))
        {
            LogMessage.AsInfo("Not signed in.");
            return;
        }

        // Same lock as the refresh path: a refresh in flight must not write
        // the session back after it was removed.
        using var lockHandle = await CrossProcessFileLock.TryAcquireAsync(
            Path.Combine(welteLioDir, "identity-refresh.lock"),
            TimeSpan.FromSeconds(10),
            CancellationToken.None);

        if (lockHandle is null)
        {
            throw new SystemErrorException(
                "Could not acquire the Identity session lock - another process " +
                "is refreshing it. Try again shortly.");
        }

        // Files that are missing are skipped, so a partial session is still cleared.
        foreach (var file in SessionFiles)
        {
            var path = Path.Combine(welteLioDir, file);

            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        LogMessage.AsSuccess("Signed out.");
    }
}
