/*
 * Registers a "sentinel-services" command with a service-type option and asks the Sentinel service
 * for its services, passing that option's value, which may be null. An empty result logs a warning
 * and stops. Otherwise the services are drawn as a bordered text table, sized to the widest value
 * in each column, and written as one info log message.
 */
using System.Text;
using WelteLio.CLI.Options;
using Bellemex.Toolbox.Logging;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Command to list services registered with Sentinel.
/// </summary>
public class GetSentinelServicesCommand : BaseCommand
{
    public GetSentinelServicesCommand() : base("sentinel-services", "List services registered with Sentinel")
    {
        Add(new ServiceTypeOption());
    }

    protected override async Task ExecuteAsync()
    {
        var sentinelService = GetRequiredService<ISentinelService>();
        var serviceType = GetValue<string?, ServiceTypeOption>();

        LogMessage.AsInfo("Fetching services from Sentinel...");

        var services = await sentinelService.GetServicesAsync(serviceType);

        // Returning here also keeps DisplayAsTable from running on an empty list, where the Max
        // calls would throw InvalidOperationException.
        if (services.Count == 0)
        {
            LogMessage.AsWarning("No services found.");
            return;
        }

        DisplayAsTable(services);
    }

    private void DisplayAsTable(List<Shared.Models.Sentinel.ServiceInfo> services)
    {
        // Calculate column widths
        var nameWidth = Math.Max("Name".Length, services.Max(s => s.Name?.Length ?? 0));
        // Each width is the longer of the header text and the longest value, with null counted as
        // zero; for example, IDs of lengths 3 and 12 give idWidth 12.
        var idWidth = Math.Max("ID".Length, services.Max(s => s.Id?.Length ?? 0));
        var typeWidth = Math.Max("Type".Length, services.Max(s => s.Type?.Length ?? 0));
        var hostWidth = Math.Max("Host".Length, services.Max(s => s.Host?.Length ?? 0));
        var portWidth = Math.Max("Port".Length, services.Max(s => s.Port.ToString().Length));
        // "Status" has 6 characters, so this always yields 8, which fits "online" and "offline".
        var statusWidth = Math.Max("Status".Length, 8);

        var sb = new StringBuilder();

        // Header separator
        var separator = $"+-{new string('-', nameWidth)}-+-{new string('-', idWidth)}-+-{new string('-', typeWidth)}-+-{new string('-', hostWidth)}-+-{new string('-', portWidth)}-+-{new string('-', statusWidth)}-+";

        // Header row
        var header = $"| {"Name".PadRight(nameWidth)} | {"ID".PadRight(idWidth)} | {"Type".PadRight(typeWidth)} | {"Host".PadRight(hostWidth)} | {"Port".PadRight(portWidth)} | {"Status".PadRight(statusWidth)} |";

        // Each separator segment adds one dash on each side of a column's width, matching the "| "
        // and " |" padding around cells, so borders line up with the rows.
        sb.AppendLine(separator);
        sb.AppendLine(header);
        sb.AppendLine(separator);

        // Data rows
        foreach (var service in services)
        {
            // Nulls become empty strings so that every cell is still padded to its column width.
            var name = (service.Name ?? "").PadRight(nameWidth);
            var id = (service.Id ?? "").PadRight(idWidth);
            var type = (service.Type ?? "").PadRight(typeWidth);
            var host = (service.Host ?? "").PadRight(hostWidth);
            var port = service.Port.ToString().PadRight(portWidth);
            var status = (service.IsOnline ? "online" : "offline").PadRight(statusWidth);

            sb.AppendLine($"| {name} | {id} | {type} | {host} | {port} | {status} |");
        }

        sb.AppendLine(separator);

        // The whole table is sent as a single info message, so its lines stay together.
        LogMessage.AsInfo(sb.ToString());
    }
}
