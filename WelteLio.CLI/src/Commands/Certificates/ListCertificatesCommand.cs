/*
 * Lists every certificate the service returns, one block per certificate with its validity,
 * creation date and file paths.
 */
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Certificates;

/// <summary>
/// Lists every certificate.
/// </summary>
public class ListCertificatesCommand : ResourceGetCommand<Certificate>
{
    public ListCertificatesCommand() : base("list", "List the certificates on this host", "Certificates")
    {
    }

    protected override async Task<IReadOnlyList<Certificate>> GetResourcesAsync()
    {
        var certificateService = GetRequiredService<ICertificateService>();
        return await certificateService.GetCertificatesAsync();
    }

    protected override void DisplayResource(Certificate resource)
    {
        // IsValid comes from the service's model; this only turns it into the word shown in
        // brackets.
        var status = resource.IsValid ? "valid" : "invalid";
        LogMessage.AsSuccess($"- {resource.Hostname} [{status}]");
        // CreatedDate is nullable, so a certificate without one prints an empty value after
        // "Created:" rather than failing.
        LogMessage.AsInfo($"  Created: {resource.CreatedDate?.ToString("yyyy-MM-dd HH:mm:ss")}");
        LogMessage.AsInfo($"  Certificate: {resource.CertPath}");
        LogMessage.AsInfo($"  Private Key: {resource.KeyPath}");
    }
}
