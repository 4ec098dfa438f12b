/*
 * Boolean --yes flag, also -y, taking no value, that skips confirmation prompts, e.g. in scripts.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class YesOption : Option<bool>
{
    public YesOption()
        : base("--yes", ["-y"])
    {
        Description = "Don't ask before going ahead (needed where nobody can answer, e.g. in a script)";
        Arity = ArgumentArity.Zero;
    }
}
