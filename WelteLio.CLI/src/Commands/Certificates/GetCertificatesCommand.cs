/*
 * Lists SSL certificates by resolving the certificate service, fetching its certificates and
 * printing each one as a success-level headline followed by indented info lines for creation time,
 * certificate path and key path.
 */
using System.Collections.Generic;
using System.CommandLine;
using System.Threading.Tasks;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Resources;

namespace WelteLio.CLI.Commands.Certificates
{
    public class GetCertificatesCommand : ResourceGetCommand<Certificate>
    {
        public GetCertificatesCommand() : base(
            "certificates", 
            "List available SSL certificates", 
            "Certificates")
        {
        }
        protected override async Task<IReadOnlyList<Certificate>> GetResourcesAsync()
        {
            var certificateService = GetRequiredService<ICertificateService>();
            return await certificateService.GetCertificatesAsync();
        }

        protected override void DisplayResource(Certificate resource)
        {
            // The validity flag is folded into the headline, so an invalid entry reads like "-
            // api.local [invalid]".
            var status = resource.IsValid ? "valid" : "invalid";
            LogMessage.AsSuccess($"- {resource.Hostname} [{status}]");
            // CreatedDate is nullable. When it is null the conditional call yields null and the
            // line ends right after "Created: ". Otherwise it is printed as year-month-day with a
            // 24-hour time.
            LogMessage.AsInfo($"  Created: {resource.CreatedDate?.ToString("yyyy-MM-dd HH:mm:ss")}");
            LogMessage.AsInfo($"  Certificate: {resource.CertPath}");
            LogMessage.AsInfo($"  Private Key: {resource.KeyPath}");
        }
    }
}
