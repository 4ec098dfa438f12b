using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Certificate hostname argument for certificate commands.
/// </summary>
public class CertificateArgument : Argument<string>
{
    /// <summary>
    /// The argument is required: arity is System.CommandLine's default.
    /// </summary>
    public CertificateArgument() : base("hostname")
    {
        Description = "hostname for the certificate";
    }
}
