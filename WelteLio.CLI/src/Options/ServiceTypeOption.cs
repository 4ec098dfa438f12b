/*
 * Optional --type string that filters listed services by type; it is null when not given.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class ServiceTypeOption : Option<string?>
{
    public ServiceTypeOption()
        : base("--type")
    {
        Description = "Filter services by type (optional)";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
