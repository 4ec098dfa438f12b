/*
 * Boolean --pre-release flag that includes versions with suffixes such as -ci, -beta or -preview.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class PrereleaseOption : Option<bool>
{
    public PrereleaseOption()
        : base("--pre-release")
    {
        Description = "Include pre-release versions (versions with suffixes like -ci, -beta, -preview)";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
