/*
 * Loads the CLI configuration, overwrites only the fields whose option was given a non-blank
 * value, checks each fingerprint, saves, and prints the full result with ConfigShowCommand.Print.
 * Every check throws before Save, so an invalid fingerprint leaves the stored file untouched even
 * when other options in the same call were valid.
 */
using System.CommandLine;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared;

namespace WelteLio.CLI.Commands.Config;

/// <summary>
/// Sets the Identity/Sentinel/Registry URLs and the root fingerprints, stored in the CLI configuration file.
/// At least one option is required.
/// </summary>
public class ConfigSetCommand : BaseCommand
{
    public ConfigSetCommand() : base("set", "Set the Identity/Sentinel/Registry URLs and the root fingerprints")
    {
        Add(new IdentityUrlOption());
        Add(new SentinelUrlOption());
        Add(new SentinelCaFingerprintOption());
        Add(new RegistryUrlOption());
        Add(new MaintenanceRootOption());
    }

    protected override Task ExecuteAsync()
    {
        var configService = GetRequiredService<ICliConfigService>();
        var config = configService.Load();

        var identityUrl = GetValue<string, IdentityUrlOption>();
        var sentinelUrl = GetValue<string, SentinelUrlOption>();
        var fingerprint = GetValue<string, SentinelCaFingerprintOption>();
        var registryUrl = GetValue<string, RegistryUrlOption>();
        var maintenanceRoot = GetValue<string, MaintenanceRootOption>();

        // Tracks whether any option was applied, so a call with no usable option is rejected
        // instead of rewriting the file unchanged.
        var changed = false;

        // Blank or whitespace-only values count as not given, so this command can set a field but
        // cannot clear one.
        if (!string.IsNullOrWhiteSpace(identityUrl))
        {
            config.IdentityUrl = identityUrl.Trim();
            changed = true;
        }

        if (!string.IsNullOrWhiteSpace(sentinelUrl))
        {
            config.SentinelUrl = sentinelUrl.Trim();
            changed = true;
        }

        if (!string.IsNullOrWhiteSpace(fingerprint))
        {
            // A SHA-256 digest is 32 bytes, which is 64 hex characters; any other length after
            // normalization is rejected, e.g. a 40-character value fails here.
            var normalized = CaFingerprint.Normalize(fingerprint);
            if (normalized.Length != 64)
            {
                throw new UserErrorException("A root fingerprint is 64 hex characters (SHA-256).");
            }

            config.SentinelCaFingerprint = normalized;
            changed = true;
        }

        if (!string.IsNullOrWhiteSpace(registryUrl))
        {
            config.RegistryUrl = registryUrl.Trim();
            changed = true;
        }

        if (!string.IsNullOrWhiteSpace(maintenanceRoot))
        {
            // The maintenance root follows the same normalization and the same 64-character rule
            // as the Sentinel CA root.
            var normalized = CaFingerprint.Normalize(maintenanceRoot);
            if (normalized.Length != 64)
            {
                throw new UserErrorException("A maintenance root fingerprint is 64 hex characters (SHA-256).");
            }

            config.MaintenanceRootFingerprint = normalized;
            changed = true;
        }

        // Reached only when every option was absent or blank.
        if (!changed)
        {
            throw new UserErrorException("Nothing to set: pass at least one option (`weltelio config set --help`).");
        }

        configService.Save(config);

        Bellemex.Toolbox.Logging.LogMessage.AsSuccess("Configuration updated.");
        // Prints every field, not only the changed ones, so the user sees the whole stored state.
        ConfigShowCommand.Print(config);

        return Task.CompletedTask;
    }
}
