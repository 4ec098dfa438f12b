using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// The module argument when the command also accepts --all.
/// </summary>
public class OptionalModuleArgument : Argument<string?>
{
    public OptionalModuleArgument() : base("module")
    {
        Description = "The module, optionally with a version: sentinel, or sentinel@2026.11.1";
        // Arity ZeroOrOne lets --all stand in for the module; the command itself has to require
        // one of the two.
        Arity = ArgumentArity.ZeroOrOne;
    }
}
