/*
 * Repeatable --host option that collects hostnames or IP addresses into an array, for service
 * tokens.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class HostOption : Option<string[]>
{
    public HostOption()
        : base("--host")
    {
        Description = "A hostname (or IP address) the service may register with and get its certificate for; " +
                      "repeat it for internal and external names. Required for a service token, no wildcards";
        Arity = ArgumentArity.ZeroOrMore;
        // Each --host takes one value, so several names need the option repeated: --host a --host
        // b.
        AllowMultipleArgumentsPerToken = false;
    }
}
