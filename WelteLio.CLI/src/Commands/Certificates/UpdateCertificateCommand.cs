/*
 * Renews either one certificate by hostname or all of them at once. LoadResource does not fetch
 * anything. It builds a Certificate that only carries a hostname, or the marker hostname "--all"
 * when the all option is set. UpdateResourceInstanceAsync branches on that marker, calling
 * RenewAllCertificatesAsync or RenewCertificateAsync, and does all the logging itself. For that
 * reason OnResourceUpdated is left empty.
 */
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Certificates;

/// <summary>
/// Update/Renew command for certificates
/// </summary>
public class UpdateCertificateCommand : ResourceUpdateCommand<Certificate, OptionalCertificateArgument>
{
    private readonly AllOption _allOption;

    public UpdateCertificateCommand()
        : base("certificate", "Update/renew SSL certificates")
    {
        _allOption = new AllOption
        {
            Description = "Renew all certificates",
        };

        Add(_allOption);
    }

    protected override Certificate LoadResource()
    {
        var all = GetValue<bool, AllOption>();
        var hostname = GetValue<string?, OptionalCertificateArgument>();

        // The all option is checked first, so when both it and a hostname are given, the hostname
        // is ignored.
        if (all)
        {
            // For 'renew --all', we return a special marker certificate
            // UpdateResourceInstanceAsync will handle the --all case
            return new Certificate { Hostname = "--all" };
        }

        // A hostname of only whitespace counts as missing. Without the all option this ends the
        // command with an InvalidOperationException.
        if (string.IsNullOrWhiteSpace(hostname))
        {
            throw new InvalidOperationException("Either --all option or hostname argument is required");
        }

        return new Certificate { Hostname = hostname };
    }

    protected override async Task UpdateResourceInstanceAsync(Certificate resource)
    {
        var certificateService = GetRequiredService<ICertificateService>();

        // This string comparison is how the marker from LoadResource is recognised. It must stay
        // identical to the value set there.
        if (resource.Hostname == "--all")
        {
            LogMessage.AsInfo("Renewing all certificates...");
            var renewed = await certificateService.RenewAllCertificatesAsync();

            // An empty result returns early, so no success line is logged when nothing was
            // renewed.
            if (renewed.Count == 0)
            {
                LogMessage.AsInfo("No certificates needed renewal.");
                return;
            }

            LogMessage.AsSuccess($"Renewed {renewed.Count} certificate(s)");
        }
        else
        {
            LogMessage.AsInfo($"Checking certificate for '{resource.Hostname}'...");

            var updatedCert = await certificateService.RenewCertificateAsync(resource.Hostname);
            // The message uses the hostname from the Certificate the service returned, not the one
            // passed in.
            LogMessage.AsSuccess($"Certificate check complete for '{updatedCert.Hostname}'");
        }
    }

    /// <summary>
    /// Nothing is reported here, because UpdateResourceInstanceAsync already logs the outcome of
    /// both branches.
    /// </summary>
    protected override void OnResourceUpdated(Certificate resource)
    {
    }
}
