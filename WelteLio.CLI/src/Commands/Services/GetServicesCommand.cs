/*
 * Lists system services as a five-column table of name, config path, autostart, module and running
 * state. GetResourcesAsync returns the service list unchanged. DisplayResources handles the empty
 * case with a warning plus a pointer to the sentinel-services listing. Otherwise it hands off to
 * DisplayAsTable, which measures columns, builds the full text in a StringBuilder and logs it
 * once.
 */
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;
using System.Threading.Tasks;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services
{
    public class GetServicesCommand : ResourceGetCommand<Service>
    {
        public GetServicesCommand() : base(
            "services",
            "List available services",
            "Services")
        {
        }

        protected override async Task<IReadOnlyList<Service>> GetResourcesAsync()
        {
            var serviceService = GetRequiredService<IServiceService>();
            return await serviceService.GetServicesAsync();
        }

        /// <summary>
        /// Per-item output is unused; the DisplayResources override prints the table instead.
        /// </summary>
        protected override void DisplayResource(Service resource)
        {
        }

        protected override void DisplayResources(IReadOnlyList<Service> resources)
        {
            // This check must come before DisplayAsTable, whose Max calls throw on an empty list.
            if (resources.Count == 0)
            {
                LogMessage.AsWarning("No system services found.");
                LogMessage.AsInfo("Use 'weltelio get sentinel-services' to list Sentinel-registered services.");
                return;
            }

            DisplayAsTable(resources);
        }

        private void DisplayAsTable(IReadOnlyList<Service> services)
        {
            // Widths are the larger of the header length and the longest value, with nulls
            // counting as 0. For example, config paths up to 24 characters give max(11, 24) = 24.
            var nameWidth = global::System.Math.Max("Name".Length, services.Max(s => s.Name?.Length ?? 0));
            var configPathWidth = global::System.Math.Max("Config Path".Length, services.Max(s => s.ConfigPath?.Length ?? 0));
            var autostartWidth = global::System.Math.Max("Autostart".Length, 9); // "enabled" or "disabled"
            var moduleWidth = global::System.Math.Max("Module".Length, services.Max(s => s.Module?.Length ?? 0));
            var statusWidth = global::System.Math.Max("Status".Length, 7); // len("running")

            var sb = new global::System.Text.StringBuilder();
            // Each border segment is width + 2 dashes, covering the space on either side of the
            // padded cell text.
            var topBorder = $"+-{new string('-', nameWidth)}-+-{new string('-', configPathWidth)}-+-{new string('-', autostartWidth)}-+-{new string('-', moduleWidth)}-+-{new string('-', statusWidth)}-+";
            var headerRow = $"| {"Name".PadRight(nameWidth)} | {"Config Path".PadRight(configPathWidth)} | {"Autostart".PadRight(autostartWidth)} | {"Module".PadRight(moduleWidth)} | {"Status".PadRight(statusWidth)} |";

            sb.AppendLine(topBorder);
            sb.AppendLine(headerRow);
            sb.AppendLine(topBorder);

            foreach (var service in services)
            {
                var nameCell = (service.Name ?? "").PadRight(nameWidth);
                var configPathCell = (service.ConfigPath ?? "").PadRight(configPathWidth);
                // Boolean flags become fixed words whose lengths the fixed widths above already
                // cover, so every row keeps the border's alignment.
                var autostartCell = (service.IsEnabled ? "enabled" : "disabled").PadRight(autostartWidth);
                var moduleCell = (service.Module ?? "").PadRight(moduleWidth);
                var statusCell = (service.IsActive ? "running" : "stopped").PadRight(statusWidth);

                sb.AppendLine($"| {nameCell} | {configPathCell} | {autostartCell} | {moduleCell} | {statusCell} |");
            }

            sb.AppendLine(topBorder);
            LogMessage.AsInfo(sb.ToString());
        }
    }
}
