/*
 * Shows the stored CLI configuration, either as JSON or as one labelled line per field; Print is
 * shared with ConfigSetCommand so both commands display it identically.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Config;

/// <summary>
/// Shows the CLI's configuration.
/// </summary>
public class ConfigShowCommand : BaseCommand
{
    public ConfigShowCommand() : base("show", "Show the CLI's configuration")
    {
        // Adds the output choice that decides between the JSON and plain-text branches.
        Add(new OutputOption());
    }

    protected override Task ExecuteAsync()
    {
        var config = GetRequiredService<ICliConfigService>().Load();

        if (JsonOutput)
        {
            WriteJson(config);
        }
        else
        {
            Print(config);
        }

        return Task.CompletedTask;
    }

    /// <summary>
    /// Each unset field prints "(not set)" instead of an empty value, so a missing URL or
    /// fingerprint is visible at a glance.
    /// </summary>
    internal static void Print(CliConfig config)
    {
        LogMessage.AsInfo($"  Identity URL: {config.IdentityUrl ?? "(not set)"}");
        LogMessage.AsInfo($"  Sentinel URL: {config.SentinelUrl ?? "(not set)"}");
        LogMessage.AsInfo($"  Sentinel CA root: {config.SentinelCaFingerprint ?? "(not set)"}");
        LogMessage.AsInfo($"  Registry URL: {config.RegistryUrl ?? "(not set)"}");
        LogMessage.AsInfo($"  Maintenance root: {config.MaintenanceRootFingerprint ?? "(not set)"}");
    }
}
