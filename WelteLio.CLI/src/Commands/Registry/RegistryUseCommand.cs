using System.CommandLine;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Registry;

/// <summary>
/// `weltelio registry use &lt;url&gt; --token &lt;token&gt;`: get this host's modules from a Registry that runs
/// elsewhere - the site's central one, or a host's own `weltelio registry init` mirror - by saving its URL and
/// read token for this CLI (plan/Decision-Service-Installation.md).
/// </summary>
public class RegistryUseCommand : BaseCommand
{
    private readonly Argument<string> _url = new("url") { Description = "The Registry, e.g. https://registry.internal:5384" };
    private readonly Option<string> _token = new("--token") { Description = "A read token of that Registry", Required = true };

    public RegistryUseCommand() : base("use", "Get this host's modules from a Registry that runs elsewhere")
    {
        Add(_url);
        Add(_token);
    }

    protected override async Task ExecuteAsync()
    {
        // The URL is normalized before the https check, so the check sees the same form that gets
        // saved. The prefix match ignores case.
        string registryUrl = SetupSteps.NormalizeUrl(ParseResult.GetValue(_url)!);

        // Module archives are code this host will run: a read token moves over https, full stop.
        if (!registryUrl.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            throw new UserErrorException($"A Registry on another host needs https: module archives are code this host will run ({registryUrl}).");

        string token = ParseResult.GetValue(_token)!;

        // The token is tried against the Registry first. The URL and token are saved only after
        // that call returns.
        await SetupSteps.EnsureRegistryTakesAsync(GetRequiredService<IHttpClientFactory>().CreateClient(), registryUrl, token);

        GetRequiredService<IRegistryConfigService>().SaveRegistryToken(token);

        ICliConfigService cliConfigService = GetRequiredService<ICliConfigService>();
        CliConfig cliConfig = cliConfigService.Load();
        cliConfig.RegistryUrl = registryUrl;
        cliConfigService.Save(cliConfig);

        Bellemex.Toolbox.Logging.LogMessage.AsSuccess("The CLI uses the Registry at " + registryUrl + ".");
    }
}
