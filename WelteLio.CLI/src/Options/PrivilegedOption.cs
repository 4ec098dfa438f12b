/*
 * Boolean --privileged flag asking for a service to run with root privileges.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class PrivilegedOption : Option<bool>
{
    public PrivilegedOption()
        : base("--privileged")
    {
        Description = "Run service with root privileges (required for Runner module)";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
