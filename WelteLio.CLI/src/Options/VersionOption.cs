/*
 * Declares a System.CommandLine string option, --version, with no default value assigned.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class VersionOption : Option<string>
{
    public VersionOption() : base("--version")
    {
        this.Description = "Specific version (default: latest)";
    }
}
