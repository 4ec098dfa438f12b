/*
 * Boolean --verbose flag, also -v, that shows the programs run and full errors.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class VerboseOption : Option<bool>
{
    public VerboseOption()
        : base("--verbose", ["-v"])
    {
        Description = "Show the programs the CLI runs, and errors in full";
        Arity = ArgumentArity.Zero;
        // Recursive, so every subcommand below the one it is added to accepts it too.
        Recursive = true;
    }
}
