/*
 * Lists the services installed on this host, as IServiceService reports them, in a bordered text
 * table. An empty list gives a warning and points to the Sentinel listing instead. Each column is
 * as wide as its header or its longest value, whichever is larger, so every row lines up with the
 * borders.
 */
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// List the services on this host - read from their systemd units, not from Sentinel:
/// `sentinel services` prints what the graph knows, this what is installed here. The two
/// are meant to agree (Sentinel schedules against the graph; ADR 0043).
/// </summary>
public class ListServicesCommand() : ResourceGetCommand<Service>("list", "List the services on this host", "Services", [])
{
    protected override async Task<IReadOnlyList<Service>> GetResourcesAsync()
    {
        var serviceService = GetRequiredService<IServiceService>();
        return await serviceService.GetServicesAsync();
    }

    /// <summary>
    /// This does nothing, because the listing is always printed through DisplayResources below.
    /// </summary>
    protected override void DisplayResource(Service resource) { } // required by base; the table path only

    protected override void DisplayResources(IReadOnlyList<Service> resources)
    {
        // This early return also guards DisplayAsTable, whose Max calls would throw on an empty
        // sequence.
        if (resources.Count == 0)
        {
            LogMessage.AsWarning("No services on this host.");
            LogMessage.AsInfo("Use 'weltelio sentinel services' to list the services registered with Sentinel.");
            return;
        }

        DisplayAsTable(resources);
    }

    private void DisplayAsTable(IReadOnlyList<Service> services)
    {
        // With the names "mal-1" (5) and "warden" (6), the width is max(4, 6) = 6, and a missing
        // name counts as 0.
        var nameWidth = Math.Max("Name".Length, services.Max(s => s.Name?.Length ?? 0));
        var configPathWidth = Math.Max("Config Path".Length, services.Max(s => s.ConfigPath?.Length ?? 0));
        // The values are "enabled" or "disabled" (at most 8 characters), so the 9-character header
        // sets the width at 9.
        var autoStartWidth = Math.Max("Autostart".Length, 9);
        var moduleWidth = Math.Max("Module".Length, services.Max(s => s.Module?.Length ?? 0));
        // Both "running" and "stopped" are 7 characters, one more than the header, so the width is
        // 7.
        var statusWidth = Math.Max("Status".Length, 7); // "running".Length

        var table = new System.Text.StringBuilder();

        // Each cell is written as "| " + padded text + " |", so the border puts a dash under each
        // padding space. "+-" + dashes + "-+" is as wide as its column.
        var topBorder = $"+-{new string('-', nameWidth)}-+-{new string('-', configPathWidth)}-+-{new string('-', autoStartWidth)}-+-{new string('-', moduleWidth)}-+-{new string('-', statusWidth)}-+";
        var headerRow = $"| {"Name".PadRight(nameWidth)} | {"Config Path".PadRight(configPathWidth)} | {"Autostart".PadRight(autoStartWidth)} | {"Module".PadRight(moduleWidth)} | {"Status".PadRight(statusWidth)} |";

        table.AppendLine(topBorder);
        table.AppendLine(headerRow);
        table.AppendLine(topBorder);

        foreach (var service in services)
        {
            var name = (service.Name ?? "").PadRight(nameWidth);
            var configPath = (service.ConfigPath ?? "").PadRight(configPathWidth);
            // IsEnabled is shown in the Autostart column, and IsActive in the Status column below.
            var autoStart = (service.IsEnabled ? "enabled" : "disabled").PadRight(autoStartWidth);
            var module = (service.Module ?? "").PadRight(moduleWidth);
            var status = (service.IsActive ? "running" : "stopped").PadRight(statusWidth);
            table.AppendLine($"| {name} | {configPath} | {autoStart} | {module} | {status} |");
        }

        table.AppendLine(topBorder);
        // The whole table goes out as a single info message, not line by line.
        LogMessage.AsInfo(table.ToString());
    }
}
