/*
 * Creates a certificate for the hostname argument through ICertificateService, either self-signed
 * or by the default path with an optional RSA key, and then logs the hostname and the two file
 * paths of the certificate the service returned.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Certificates;

/// <summary>
/// Creates a certificate - by default a Let's Encrypt one,
/// or a local self-signed one with --self-signed.
/// </summary>
public class CreateCertificateCommand : ResourceCreateCommand<Certificate, CertificateArgument>
{
    private readonly RsaOption _rsaOption;
    private readonly SelfSignedOption _selfSignedOption;

    public CreateCertificateCommand() : base("create", "Create a certificate (Let's Encrypt, or --self-signed)")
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

        // The self-signed check comes first, so --rsa has no effect when --self-signed is also
        // given; the self-signed call leaves validYears at the interface default of 5.
        if (GetValue<bool, SelfSignedOption>())
        {
            LogMessage.AsInfo($"Generating self-signed certificate for hostname '{hostname}'...");
            return await certificateService.CreateSelfSignedCertificateAsync(hostname);
        }

        // useRsa is the only choice passed to the default path; without --rsa it is false,
        // matching the interface default.
        var useRsa = GetValue<bool, RsaOption>();
        LogMessage.AsInfo($"Creating certificate for hostname '{hostname}'...");
        return await certificateService.CreateCertificateAsync(hostname, useRsa);
    }

    /// <summary>
    /// Reports from the returned resource, so the paths shown are the ones the service filled in
    /// rather than ones computed here.
    /// </summary>
    protected override void OnResourceCreated(Certificate resource)
    {
        LogMessage.AsSuccess($"Certificate for '{resource.Hostname}' created successfully.");
        LogMessage.AsInfo($"  Certificate: {resource.CertPath}");
        LogMessage.AsInfo($"  Private Key: {resource.KeyPath}");
    }
}
