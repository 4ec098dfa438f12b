/*
 * Builds the `module` command by registering the list, install, update and remove subcommands; it
 * adds no options or handler itself.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Modules;

namespace WelteLio.CLI.Commands;

public class ModuleCommand : BaseCommand
{
    public ModuleCommand() : base("module", "The modules on this host, from the Registry")
    {
        Add(new ListModulesCommand());
        Add(new InstallModuleCommand());
        Add(new UpdateModuleCommand());
        Add(new RemoveModuleCommand());
    }
}
