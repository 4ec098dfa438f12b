/*
 * Builds the `registry` command with its init and use subcommands and no handler of its own.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Registry;

namespace WelteLio.CLI.Commands;

public class RegistryCommand : BaseCommand
{
    public RegistryCommand() : base("registry", "Where this host gets its modules from")
    {
        Add(new RegistryInitCommand());
        Add(new RegistryUseCommand());
    }
}
