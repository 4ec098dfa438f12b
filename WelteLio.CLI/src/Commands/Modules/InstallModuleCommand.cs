/*
 * Defines the `install` subcommand for modules. InstallResourceInstanceAsync splits the required
 * module argument into a name and an optional version and passes them to IModuleService. It
 * returns the Module the service reports, and OnResourceInstalled then prints that Module's name
 * and version as the success message.
 */
using System.CommandLine;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Modules;

public class InstallModuleCommand : ResourceInstallCommand<Module, ModuleArgument>
{
    public InstallModuleCommand() : base("install", "Install a module")
    {
    }

    /// <summary>
    /// Handles module-specific installation logic using IModuleService.
    /// </summary>
    protected override async Task<Module> InstallResourceInstanceAsync()
    {
        (string? name, string? version) = ModuleArgument.Parse(GetRequiredValue<string, ModuleArgument>()!);

        IModuleService moduleService = GetRequiredService<IModuleService>();

        LogMessage.AsInfo($"Installing module '{name}'...");

        // A null version is passed through unchanged, so the service decides what an unpinned
        // install resolves to.
        return await moduleService.InstallModuleAsync(name!, version);
    }

    /// <summary>
    /// Displays success message after module installation.
    /// </summary>
    protected override void OnResourceInstalled(Module resource)
    {        
        // Uses the returned Module rather than the parsed argument, so the message shows the
        // version the service actually installed.
        LogMessage.AsSuccess($"Module '{resource.Name}' version '{resource.Version}' installed successfully.");
    }
}
