/*
 * Lists installable modules, optionally including prereleases, in a three-column table that also
 * shows the installed version of each. GetResourcesAsync fetches available and installed modules,
 * flags available ones whose name matches an installed one, and stores the installed lookup in
 * _installedModuleDict. The display code reads that field, so it must run after GetResourcesAsync.
 * Installed modules missing from the available list do not appear.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;
using System.Threading.Tasks;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Modules
{
    public class GetModulesCommand : ResourceGetCommand<Module>
    {
        /// <summary>
        /// Installed modules keyed by name. It is empty until GetResourcesAsync replaces it; after
        /// that both column sizing and the Installed cells look rows up here.
        /// </summary>
        private Dictionary<string, Module> _installedModuleDict = new();

        public GetModulesCommand() : base(
            "modules", 
            "List available modules", 
            "Modules",
            new PrereleaseOption())
        {
        }

        protected override async Task<IReadOnlyList<Module>> GetResourcesAsync()
        {
            var moduleService = GetRequiredService<IModuleService>();
            var includePrerelease = GetValue<bool, PrereleaseOption>();
            var availableModules = await moduleService.GetModulesAsync(includePrerelease: includePrerelease);

            var installedModules = await moduleService.GetInstalledModulesAsync();
            // ToDictionary throws ArgumentException if two installed modules share a name.
            var installedModuleDict = installedModules.ToDictionary(
                module => module.Name,
                module => module);

            foreach (var module in availableModules)
            {
                // Null names are skipped since they cannot be keys. Matching uses the default
                // ordinal, case-sensitive comparison on name only, so the installed version can
                // differ from the listed one.
                if (module.Name != null && installedModuleDict.TryGetValue(module.Name, out var installedModule))
                {
                    module.IsInstalled = true;
                }
            }

            _installedModuleDict = installedModuleDict;
            return availableModules;
        }

        protected override void DisplayResources(IReadOnlyList<Module> resources)
        {
            DisplayAsTable(resources);
        }

        private void DisplayAsTable(IReadOnlyList<Module> modules)
        {
            // Returning before the width calculation matters, because Enumerable.Max throws on an
            // empty list.
            if (modules.Count == 0)
            {
                LogMessage.AsWarning("No Modules found.");
                return;
            }

            // Calculate column widths
            var nameWidth = Math.Max("Name".Length, modules.Max(m => m.Name?.Length ?? 0));
            var versionWidth = Math.Max("Version".Length, modules.Max(m => m.Version?.Length ?? 0));
            // The Installed column is sized by installed versions. For example, the header's 9
            // against a version "1.2.0" of length 5 keeps the width at 9.
            var installedWidth = Math.Max("Installed".Length, modules.Max(m => m.Name != null && _installedModuleDict.TryGetValue(m.Name, out var im) ? (im.Version?.Length ?? 0) : 0));

            // Create table
            var sb = new System.Text.StringBuilder();
            var topBorder = $"+-{new string('-', nameWidth)}-+-{new string('-', versionWidth)}-+-{new string('-', installedWidth)}-+";
            var headerRow = $"| {"Name".PadRight(nameWidth)} | {"Version".PadRight(versionWidth)} | {"Installed".PadRight(installedWidth)} |";

            sb.AppendLine(topBorder);
            sb.AppendLine(headerRow);
            sb.AppendLine(topBorder);

            foreach (var module in modules)
            {
                string installedVersion;
                if (module.Name != null && _installedModuleDict.TryGetValue(module.Name, out var im))
                {
                    installedVersion = im.Version ?? "";
                }
                else
                {
                    installedVersion = "";
                }
                // A null name becomes nameWidth spaces, so the row stays aligned.
                var nameCell = (module.Name?.PadRight(nameWidth) ?? new string(' ', nameWidth));
                var versionCell = (module.Version ?? "").PadRight(versionWidth);
                var installedCell = installedVersion.PadRight(installedWidth);
                
                sb.AppendLine($"| {nameCell} | {versionCell} | {installedCell} |");
            }

            sb.AppendLine(topBorder);
            LogMessage.AsInfo(sb.ToString());
        }

        protected override void DisplayResource(Module resource)
        {
            // Not used for table display
        }
    }
}
