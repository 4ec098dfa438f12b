/*
 * Builds the `cert` command by registering the list, create, renew and delete certificate
 * subcommands; this class itself adds no options or handler.
 */
using System.CommandLine;
using WelteLio.CLI.Services;
using WelteLio.CLI.Options;
using WelteLio.CLI.Commands.Certificates;

namespace WelteLio.CLI.Commands;

public class CertCommand : BaseCommand
{
    public CertCommand()
        : base("cert", "TLS certificates on this host (Let's Encrypt or self-signed)")
    {
        Add(new ListCertificatesCommand());
        Add(new CreateCertificateCommand());
        Add(new RenewCertificateCommand());
        Add(new DeleteCertificateCommand());
    }
}
