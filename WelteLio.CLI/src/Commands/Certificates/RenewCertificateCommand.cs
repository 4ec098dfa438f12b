/*
 * Renews either one named certificate or, with --all, every certificate the service finds due. The
 * --all choice travels from LoadResource to UpdateResourceInstanceAsync as a marker Certificate
 * whose Hostname is the literal "--all", so both methods must use the same string.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Certificates;

/// <summary>
/// Renews a certificate, or every certificate with --all.
/// </summary>
public class RenewCertificateCommand : ResourceUpdateCommand<Certificate, OptionalCertificateArgument>
{
    private readonly AllOption _allOption;

    public RenewCertificateCommand() : base("renew", "Renew a certificate, or all of them")
    {
        _allOption = new AllOption
        {
            Description = "Renew all certificates"
        };

        Add(_allOption);
    }

    protected override Certificate LoadResource()
    {
        var all = GetValue<bool, AllOption>();
        var hostname = GetValue<string?, OptionalCertificateArgument>();

        // --all wins when both it and a hostname are given; the hostname is then ignored.
        if (all)
        {
            // Marker resource for --all
            return new Certificate { Hostname = "--all" };
        }

        // With neither --all nor a non-blank hostname the command stops with an
        // InvalidOperationException before any renewal is attempted.
        if (string.IsNullOrWhiteSpace(hostname))
        {
            throw new InvalidOperationException("Either --all option or hostname argument is required");
        }

        return new Certificate { Hostname = hostname };
    }

    protected override async Task UpdateResourceInstanceAsync(Certificate resource)
    {
        var certificateService = GetRequiredService<ICertificateService>();

        // Matches the marker set in LoadResource.
        if (resource.Hostname == "--all")
        {
            LogMessage.AsInfo("Renewing all certificates...");
            var renewed = await certificateService.RenewAllCertificatesAsync();

            // An empty list from RenewAllCertificatesAsync is reported as nothing needing renewal.
            if (renewed.Count == 0)
            {
                LogMessage.AsInfo("No certificates needed renewal.");
            }
            else
            {
                LogMessage.AsSuccess($"Renewed {renewed.Count} certificate(s)");
            }
        }
        else
        {
            LogMessage.AsInfo($"Checking certificate for '{resource.Hostname}'...");
            var result = await certificateService.RenewCertificateAsync(resource.Hostname);
            LogMessage.AsSuccess($"Certificate check complete for '{result.Hostname}'");
        }
    }

    /// <summary>
    /// Left empty because UpdateResourceInstanceAsync already logs the outcome of both paths.
    /// </summary>
    protected override void OnResourceUpdated(Certificate resource)
    {
        // The LogMessage in UpdateResourceInstanceAsync already provides details
    }
}
