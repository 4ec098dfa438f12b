/*
 * Deletes the certificate of a hostname: the resource is just the hostname wrapped in a
 * Certificate, the confirmation text names it, and the service deletes by hostname.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Certificates;

/// <summary>
/// Deletes a certificate and its private key.
/// </summary>
public class DeleteCertificateCommand : ResourceDeleteCommand<Certificate, CertificateArgument>
{
    public DeleteCertificateCommand() : base("delete", "Delete a certificate")
    {
    }

    /// <summary>
    /// Nothing is read from disk here; the resource carries only Hostname, so whether the
    /// certificate exists is left to DeleteCertificateAsync.
    /// </summary>
    protected override Certificate LoadResource()
    {
        var hostname = GetName<CertificateArgument>();
        return new Certificate { Hostname = hostname };
    }

    /// <summary>
    /// The prompt mentions the key as well because the deletion removes the private key along with
    /// the certificate.
    /// </summary>
    protected override string ConfirmationOf(Certificate resource) => $"Delete the certificate of '{resource.Hostname}' and its key?";

    protected override async Task DeleteResourceInstanceAsync(Certificate resource)
    {
        var certificateService = GetRequiredService<ICertificateService>();
        LogMessage.AsInfo($"Deleting certificate for hostname '{resource.Hostname}'...");
        await certificateService.DeleteCertificateAsync(resource.Hostname);
    }

    protected override void OnResourceDeleted(Certificate resource)
    {
        LogMessage.AsSuccess($"Certificate for '{resource.Hostname}' deleted successfully.");
    }
}
