/*
 * Keeps the old `update certificate` call working as a hidden alias: it makes sure the renewal
 * cron job exists, renews every certificate through ICertificateService and logs how many were
 * renewed. Both levels are hidden from help output.
 */
using System;
using System.CommandLine;
using System.Threading.Tasks;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands;

public class LegacyUpdateCommand : BaseCommand
{
    public LegacyUpdateCommand()
        : base("update", "Renamed: `weltelio cert renew --all`")
    {
        Hidden = true;
        Add(new LegacyUpdateCertificateCommand());
    }

    private sealed class LegacyUpdateCertificateCommand : BaseCommand
    {
        public LegacyUpdateCertificateCommand()
            : base("certificate", "Renamed: `weltelio cert renew --all`")
        {
            Hidden = true;
            Add(new AllOption());
        }

        protected override async Task ExecuteAsync()
        {
            var certificateService = GetRequiredService<ICertificateService>();

            // Runs before renewal, so the cron job is in place even when no certificate needs
            // renewing.
            await certificateService.EnsureRenewalCronJobExistsAsync();

            var certificates = await certificateService.RenewAllCertificatesAsync();

            LogMessage.AsInfo(certificates.Count == 0
                ? "No certificates needed renewal."
                : $"Renewed {certificates.Count} certificate(s).");
        }
    }
}
