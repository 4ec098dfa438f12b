/*
 * Lists the services registered with Sentinel, optionally narrowed by the --type option, and
 * prints them through the logger as a bordered text table. GetResourcesAsync fetches the list, and
 * DisplayResources warns when it is empty and otherwise hands it to DisplayAsTable. DisplayAsTable
 * sizes each column from its header and its longest cell. FormatEndpoints is used both to size and
 * to fill the Endpoints column, so the width and the content always agree.
 */
using System.CommandLine;
using System.Text;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Options;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;
using Logger = Bellemex.Toolbox.Logging.LogMessage;

namespace WelteLio.CLI.Commands.Sentinel;

/// <summary>Lists the services registered with Sentinel, optionally filtered by <c>--type</c>.</summary>
public class SentinelServicesCommand : ResourceGetCommand<ServiceInfo>
{
    public SentinelServicesCommand() : base("services", "List the services registered with Sentinel",
        "Services", new Option[] { new ServiceTypeOption() }) { }

    protected override async Task<IReadOnlyList<ServiceInfo>> GetResourcesAsync()
    {
        ISentinelClient sentinel = GetRequiredService<ISentinelClient>();
        // When --type is not given, this value is null and is passed to the client as it is.
        string? type = GetValue<string, ServiceTypeOption>();
        return await sentinel.GetServicesAsync(type, default, true);
    }

    protected override void DisplayResource(ServiceInfo resource) { }

    protected override void DisplayResources(IReadOnlyList<ServiceInfo> resources)
    {
        // The empty check also guards DisplayAsTable, whose Max calls would throw on an empty
        // list.
        if (resources.Count == 0)
        {
            Logger.AsWarning("No services found.");
            return;
        }

        DisplayAsTable(resources);
    }

    private void DisplayAsTable(IReadOnlyList<ServiceInfo> services)
    {
        // Null names, ids, types and hosts count as empty strings here, and the rows below print
        // them as empty cells too.
        int nameWidth = Math.Max("Name".Length, services.Max(s => (s.Name ?? "").Length));
        int idWidth = Math.Max("ID".Length, services.Max(s => (s.Id ?? "").Length));
        int typeWidth = Math.Max("Type".Length, services.Max(s => (s.Type ?? "").Length));
        int hostWidth = Math.Max("Host".Length, services.Max(s => (s.Host ?? "").Length));
        int endpointsWidth = Math.Max("Endpoints".Length, services.Max(s => FormatEndpoints(s).Length));
        // The Status width is fixed at 8, which fits "offline" (7 characters), so this width never
        // depends on the data.
        int statusWidth = Math.Max("Status".Length, 8); // "online"/"offline"

        StringBuilder output = new();
        // Each column gets its width plus two dashes, matching the single space on each side of
        // every cell in the header and the rows.
        string border = $"+-{new string('-', nameWidth)}-+-{new string('-', idWidth)}-+-{new string('-', typeWidth)}-+-{new string('-', hostWidth)}-+-{new string('-', endpointsWidth)}-+-{new string('-', statusWidth)}-+";

        output.AppendLine(border);
        output.AppendLine($"| {"Name".PadRight(nameWidth)} | {"ID".PadRight(idWidth)} | {"Type".PadRight(typeWidth)} | {"Host".PadRight(hostWidth)} | {"Endpoints".PadRight(endpointsWidth)} | {"Status".PadRight(statusWidth)} |");
        output.AppendLine(border);

        foreach (ServiceInfo service in services)
        {
            string name = (service.Name ?? "").PadRight(nameWidth);
            string id = (service.Id ?? "").PadRight(idWidth);
            string type = (service.Type ?? "").PadRight(typeWidth);
            string host = (service.Host ?? "").PadRight(hostWidth);
            string endpoints = FormatEndpoints(service).PadRight(endpointsWidth);
            string status = (service.IsOnline ? "online" : "offline").PadRight(statusWidth);
            output.AppendLine($"| {name} | {id} | {type} | {host} | {endpoints} | {status} |");
        }

        output.AppendLine(border);
        Logger.AsInfo(output.ToString());
    }

    private static string FormatEndpoints(ServiceInfo service) =>
        service.Endpoints.Count == 0
            ? "-"
            : string.Join(", ", service.Endpoints.Select(e => $"{e.Type}:{e.Endpoint}"));
}
