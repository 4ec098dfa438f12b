/*
 * Defines the `remove` subcommand for modules. LoadResource builds a Module from the parsed
 * argument alone, without checking that it is installed. ConfirmationOf supplies the prompt text,
 * and DeleteResourceInstanceAsync deletes either one version or every version, depending on
 * whether a version was given.
 */
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Modules;

public class RemoveModuleCommand : ResourceDeleteCommand<Module, ModuleArgument>
{
    public RemoveModuleCommand() : base("remove", "Remove a module from this host") { }

    protected override Module LoadResource()
    {
        (string? name, string? version) = ModuleArgument.Parse(GetRequiredValue<string, ModuleArgument>()!);

        return new Module { Name = name, Version = version };
    }

    /// <summary>
    /// A missing version means the whole module, and the prompt says so before anything is deleted.
    /// </summary>
    protected override string ConfirmationOf(Module resource) => $"Remove the module '{resource.Name}' ({resource.Version ?? "every version"}) from this host?";

    protected override async Task DeleteResourceInstanceAsync(Module resource)
    {
        IModuleService moduleService = GetRequiredService<IModuleService>();

        // The overload without a version is used when none was given. That is the path that
        // removes all versions.
        if (resource.Version != null)
            await moduleService.DeleteModuleAsync(resource.Name!, resource.Version);
        else
            await moduleService.DeleteModuleAsync(resource.Name!);
    }

    protected override void OnResourceDeleted(Module resource)
    {
        LogMessage.AsSuccess($"Module '{resource.Name}' ({resource.Version ?? "all versions"}) removed.");
    }
}
