using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Optional certificate hostname argument for commands that can work with or without it.
/// </summary>
public class OptionalCertificateArgument : Argument<string?>
{
    public OptionalCertificateArgument() : base("hostname")
    {
        Description = "hostname for the certificate";
        // ZeroOrOne lets `renew --all` run without a hostname; the command checks itself that one
        // of the two was given.
        Arity = ArgumentArity.ZeroOrOne;
    }
}
