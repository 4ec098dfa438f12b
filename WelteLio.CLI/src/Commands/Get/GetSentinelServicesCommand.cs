/*
 * Lists services registered with Sentinel, optionally filtered by the service type option, and
 * prints them as one ASCII table instead of per-item lines. GetResourcesAsync reads the type value
 * and passes it to the Sentinel client. DisplayResources warns and stops on an empty list;
 * otherwise DisplayAsTable sizes each column to its widest value and builds the whole table in a
 * StringBuilder before logging it in one call. FormatEndpoints runs once for sizing and once for
 * the cell, so both see the same text.
 */
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;
using System.Threading.Tasks;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Get;

public class GetSentinelServicesCommand : ResourceGetCommand<ServiceInfo>
{
    public GetSentinelServicesCommand() : base(
        "sentinel-services",
        "List services registered with Sentinel",
        "Services",
        new ServiceTypeOption()
    )
    {
    }

    protected override async Task<IReadOnlyList<ServiceInfo>> GetResourcesAsync()
    {
        var sentinelClient = GetRequiredService<ISentinelClient>();
        var type = GetValue<string, ServiceTypeOption>();

        return await sentinelClient.GetServicesAsync(type, default, true);
    }

    /// <summary>
    /// Per-item output is unused here, because the DisplayResources override below prints
    /// everything as a table.
    /// </summary>
    protected override void DisplayResource(ServiceInfo resource)
    {
    }

    protected override void DisplayResources(IReadOnlyList<ServiceInfo> resources)
    {
        // This check must stay ahead of DisplayAsTable, whose Enumerable.Max calls throw on an
        // empty sequence.
        if (resources.Count == 0)
        {
            LogMessage.AsWarning("No services found.");
            return;
        }

        DisplayAsTable(resources);
    }

    private void DisplayAsTable(IReadOnlyList<ServiceInfo> services)
    {
        // Each width is the longer of the header and the longest value, with null counted as 0.
        // For example, names "api" and "gateway-main" give max(4, 12) = 12.
        var nameWidth = global::System.Math.Max("Name".Length, services.Max(s => s.Name?.Length ?? 0));
        var idWidth = global::System.Math.Max("ID".Length, services.Max(s => s.Id?.Length ?? 0));
        var typeWidth = global::System.Math.Max("Type".Length, services.Max(s => s.Type?.Length ?? 0));
        var hostWidth = global::System.Math.Max("Host".Length, services.Max(s => s.Host?.Length ?? 0));
        var endpointsWidth = global::System.Math.Max("Endpoints".Length, services.Max(s => FormatEndpoints(s).Length));
        // Status is fixed at 8 characters rather than measured, which fits both "online" and
        // "offline".
        var statusWidth = global::System.Math.Max("Status".Length, 8);

        var sb = new global::System.Text.StringBuilder();
        // Each border segment is width + 2 dashes, matching the single space on each side of a
        // padded cell, so the '+' corners line up with the '|' separators.
        var topBorder = $"+-{new string('-', nameWidth)}-+-{new string('-', idWidth)}-+-{new string('-', typeWidth)}-+-{new string('-', hostWidth)}-+-{new string('-', endpointsWidth)}-+-{new string('-', statusWidth)}-+";
        var headerRow = $"| {"Name".PadRight(nameWidth)} | {"ID".PadRight(idWidth)} | {"Type".PadRight(typeWidth)} | {"Host".PadRight(hostWidth)} | {"Endpoints".PadRight(endpointsWidth)} | {"Status".PadRight(statusWidth)} |";

        sb.AppendLine(topBorder);
        sb.AppendLine(headerRow);
        sb.AppendLine(topBorder);

        foreach (var service in services)
        {
            var nameCell = (service.Name ?? "").PadRight(nameWidth);
            var idCell = (service.Id ?? "").PadRight(idWidth);
            var typeCell = (service.Type ?? "").PadRight(typeWidth);
            var hostCell = (service.Host ?? "").PadRight(hostWidth);
            var endpointsCell = FormatEndpoints(service).PadRight(endpointsWidth);
            var statusCell = (service.IsOnline ? "online" : "offline").PadRight(statusWidth);

            sb.AppendLine($"| {nameCell} | {idCell} | {typeCell} | {hostCell} | {endpointsCell} | {statusCell} |");
        }

        sb.AppendLine(topBorder);
        LogMessage.AsInfo(sb.ToString());
    }

    /// <summary>
    /// Renders endpoints as Type:Endpoint pairs joined by ", ", or "-" when there are none, so the
    /// cell is never blank.
    /// </summary>
    private static string FormatEndpoints(ServiceInfo service)
    {
        if (service.Endpoints.Count == 0)
        {
            return "-";
        }

        return string.Join(", ", service.Endpoints.Select(e => $"{e.Type}:{e.Endpoint}"));
    }
}
