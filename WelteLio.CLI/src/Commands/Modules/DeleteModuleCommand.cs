/*
 * Deletes a module by name, optionally limited to one version given through the version option.
 * LoadResource only wraps the name argument in a new Module without looking anything up.
 * DeleteResourceInstanceAsync then picks the service overload depending on whether a version was
 * supplied. OnResourceDeleted reads the option again and reports that version or "all versions".
 */
using System.Threading.Tasks;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Modules
{
    public class DeleteModuleCommand : ResourceDeleteCommand<Module, ModuleArgument>
    {
        public DeleteModuleCommand() : base("module", "Delete a module")
        {
            Add(new VersionOption());
        }

        protected override Module LoadResource()
        {
            var moduleName = GetName<ModuleArgument>();
            return new Module { Name = moduleName };
        }

        protected override async Task DeleteResourceInstanceAsync(Module resource)
        {
            var moduleName = resource.Name;
            var version = GetValue<string, VersionOption>();

            // A missing name is logged as an error and the method returns normally, without
            // calling the module service.
            if (moduleName == null)
            {
                LogMessage.AsError("Module name is required");
                return;
            }
            var moduleService = GetRequiredService<IModuleService>();
            // With no version given, the name-only overload is used.
            if (version != null)
            {
                await moduleService.DeleteModuleAsync(moduleName, version);
            }
            else
            {
                await moduleService.DeleteModuleAsync(moduleName);
            }
        }

        protected override void OnResourceDeleted(Module resource)
        {
            var version = GetValue<string, VersionOption>() ?? "all versions";
            LogMessage.AsSuccess($"Module '{resource.Name}' ({version}) deleted successfully.");
        }
    }
}
