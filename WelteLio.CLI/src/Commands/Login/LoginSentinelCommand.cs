/*
 * Stores Sentinel credentials the same way the registry command does, writing the required token
 * and base URL to sentinel-token and sentinel-url beside the registry files in the user's
 * .weltelio folder.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Options;
using WelteLio.Shared;

namespace WelteLio.CLI.Commands.Login;

public class LoginSentinelCommand : BaseCommand
{
    public LoginSentinelCommand() : base("sentinel", "Store Sentinel management token")
    {
        Add(new TokenOption());
        Add(new UrlOption());
    }

    protected override async Task ExecuteAsync()
    {
        // Both options are marked Required, so parsing stops a call that lacks either one before
        // this method runs.
        var token = GetRequiredValue<string, TokenOption>();
        var url = GetRequiredValue<string, UrlOption>();

        var welteLioDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltelio");
        Directory.CreateDirectory(welteLioDir);

        var tokenFile = Path.Combine(welteLioDir, "sentinel-token");
        var urlFile = Path.Combine(welteLioDir, "sentinel-url");

        // The token is written first, so if that write throws, the URL file is left untouched.
        OwnerOnlyFile.WriteAllText(tokenFile, token);
        await File.WriteAllTextAsync(urlFile, url);

        LogMessage.AsSuccess("Sentinel token stored successfully");
        LogMessage.AsInfo($"Token location: {tokenFile}");
        LogMessage.AsInfo($"URL location: {urlFile}");
    }
}
