/*
 * Takes a registry token and base URL from required options and saves each to its own file in the
 * .weltelio folder under the user profile, replacing any values stored earlier.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Options;
using WelteLio.Shared;

namespace WelteLio.CLI.Commands.Login;

public class LoginRegistryCommand : BaseCommand
{
    public LoginRegistryCommand() : base("registry", "Store registry read-only token")
    {
        Add(new TokenOption());
        Add(new UrlOption());
    }

    protected override async Task ExecuteAsync()
    {
        var token = GetRequiredValue<string, TokenOption>();
        var url = GetRequiredValue<string, UrlOption>();

        // Shared with the sentinel command; both write into the same .weltelio folder.
        var welteLioDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltelio");
        // Succeeds without change when the folder already exists, so repeated logins reuse it.
        Directory.CreateDirectory(welteLioDir);

        var tokenFile = Path.Combine(welteLioDir, "registry-token");
        var urlFile = Path.Combine(welteLioDir, "registry-url");

        // Only the token goes through OwnerOnlyFile; the URL gets an ordinary write.
        OwnerOnlyFile.WriteAllText(tokenFile, token);
        await File.WriteAllTextAsync(urlFile, url);

        LogMessage.AsSuccess("Registry token stored successfully");
        LogMessage.AsInfo($"Token location: {tokenFile}");
        LogMessage.AsInfo($"URL location: {urlFile}");
    }
}
