/*
 * Boolean --allow-downgrade flag that lets an update move back to the newest version when the
 * installed one is newer.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class AllowDowngradeOption : Option<bool>
{
    public AllowDowngradeOption()
        : base("--allow-downgrade")
    {
        Description = "Go back to the newest version even when the installed one is newer (e.g. a pre-release)";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
