/*
 * Required --module string naming a service's module; parsing fails without it.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class ModuleOption : Option<string>
{
    public ModuleOption()
        : base("--module")
    {
        Description = "Module name for the service";
        Required = true;
    }
}
