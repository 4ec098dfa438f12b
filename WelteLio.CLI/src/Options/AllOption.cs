/*
 * Boolean --all flag for updating every module; given bare, it is true.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class AllOption : Option<bool>
{
    public AllOption()
        : base("--all")
    {
        Description = "Update all modules";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
