/*
 * Creates a certificate for the hostname given on the command line through ICertificateService.
 * CreateResourceInstanceAsync chooses between a self-signed certificate and a regular one, the
 * latter optionally with RSA. OnResourceCreated reports where the certificate and its private key
 * were stored, using the paths carried on the returned Certificate.
 */
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Certificates;

/// <summary>
/// Create command for certificates
/// </summary>
public class NewCertificateCommand : ResourceCreateCommand<Certificate, CertificateArgument>
{
    private readonly RsaOption _rsaOption;
    private readonly SelfSignedOption _selfSignedOption;

    public NewCertificateCommand()
        : base("certificate", "Create a new SSL certificate")
    {
        _rsaOption = new RsaOption();
        _selfSignedOption = new SelfSignedOption();

        Add(_rsaOption);
        Add(_selfSignedOption);
    }

    protected override async Task<Certificate> CreateResourceInstanceAsync()
    {
        var hostname = GetName<CertificateArgument>();
        var certificateService = GetRequiredService<ICertificateService>();
        var selfSigned = GetValue<bool, SelfSignedOption>();

        // The self-signed path returns before the RSA option is read, so passing RSA together with
        // self-signed has no effect here.
        if (selfSigned)
        {
            LogMessage.AsInfo($"Generating self-signed certificate for hostname '{hostname}'...");
            // Use default 5-year validity for self-signed certificates
            return await certificateService.CreateSelfSignedCertificateAsync(hostname, 5);
        }

        var useRsa = GetValue<bool, RsaOption>();

        LogMessage.AsInfo($"Creating certificate for hostname '{hostname}'...");
        return await certificateService.CreateCertificateAsync(hostname, useRsa);
    }

    protected override void OnResourceCreated(Certificate resource)
    {
        // CertPath and KeyPath are printed as the service set them on the created Certificate.
        LogMessage.AsSuccess($"Certificate for '{resource.Hostname}' created successfully.");
        LogMessage.AsInfo($"  Certificate: {resource.CertPath}");
        LogMessage.AsInfo($"  Private Key: {resource.KeyPath}");
    }
}
