/*
 * Updates one named module, or every installed module with --all, through IModuleService.
 * LoadResource checks the option combination and encodes the choice in a Module whose null Name
 * stands for "all". UpdateResourceInstanceAsync reads that choice back, and the prerelease and
 * downgrade options apply to both paths. OnResourceUpdated is left empty.
 */
using System.CommandLine;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Modules
{
    public class UpdateModuleCommand : ResourceUpdateCommand<Module, OptionalModuleArgument>
    {
        private readonly Option<string> _release;

        public UpdateModuleCommand() : base("update", "Update a module, or all of them")
        {
            _release = new Option<string>("--release")
            {
                Description = "With --all: put every installed module on this release",
            };

            Add(new AllOption { Description = "Update every installed module" });
            Add(_release);
            Add(new PrereleaseOption());
            Add(new AllowDowngradeOption());
        }

        protected override Module LoadResource()
        {
            var all = GetValue<bool, AllOption>();
            var module = GetValue<string, OptionalModuleArgument>();
            // Exactly one of the two is required. If --all is set and a name is given, both are
            // present; if neither is, both are absent. Either case fails the same way.
            if (all == !string.IsNullOrWhiteSpace(module))
                throw new UserErrorException("Name a module, or use --all - one of the two.");
            // --release is accepted only with --all. A single module takes its version from its
            // name@version argument instead.
            if (ParseResult.GetValue(_release) is not null && !all)
                throw new UserErrorException("--release goes with --all; for one module, name its version: <name>@<version>.");
            if (all)
                return new Module();

            var (name, version) = ModuleArgument.Parse(module!);
            return new Module { Name = name, Version = version };
        }

        protected override async Task UpdateResourceInstanceAsync(Module resource)
        {
            var modules = GetRequiredService<IModuleService>();
            var prerelease = GetValue<bool, PrereleaseOption>();
            var allowDowngrade = GetValue<bool, AllowDowngradeOption>();
            // A null Name can come only from the --all path in LoadResource.
            if (resource.Name is null)
            {
                var release = ParseResult.GetValue(_release);
                LogMessage.AsInfo(release is not null ? $"Updating all modules to {release}..." : "Updating all modules...");
                // The returned list names the modules that failed. Any entry turns into a
                // SystemErrorException naming them all, and the success message appears only when
                // the list is empty.
                var failed = await modules.UpdateAllModulesAsync(prerelease, release, allowDowngrade);
                if (failed.Count > 0)
                    throw new SystemErrorException($"Failed to update {failed.Count} module(s): {string.Join(", ", failed)}");
                LogMessage.AsSuccess("All modules updated successfully.");
            }
            else
            {
                var result = await modules.UpdateModuleAsync(resource.Name, prerelease, resource.Version, allowDowngrade);
                // A result that did not update is logged as info, not as an error, so it does not
                // fail the command.
                if (result.Updated) LogMessage.AsSuccess(result.FormatMessage());
                else LogMessage.AsInfo(result.FormatMessage());
            }
        }

        /// <summary>
        /// The body is empty, so nothing more happens after an update. The results were already
        /// logged in UpdateResourceInstanceAsync.
        /// </summary>
        protected override void OnResourceUpdated(Module resource)
        {
        }
    }
}
