/*
 * Fetches the newest Warden report of each host from the Sentinel client, sorts the reports by
 * host name and prints them through the logger as one bordered text table, followed by a legend
 * line. GetResourcesAsync supplies the list and DisplayResources renders it. An empty list gets a
 * warning instead of a table.
 */
using System.CommandLine;
using System.Text;
using WelteLio.CLI.Commands.Resources;
using WelteLio.Shared;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Services.Sentinel;
using Logger = Bellemex.Toolbox.Logging.LogMessage;

namespace WelteLio.CLI.Commands.Sentinel;

/// <summary>
/// Lists the newest Warden report of every host.
/// </summary>
public class SentinelHostsCommand : ResourceGetCommand<HostReport>
{
    public SentinelHostsCommand()
        : base("hosts", "The newest Warden report of every host", "Hosts") { }

    protected override async Task<IReadOnlyList<HostReport>> GetResourcesAsync()
    {
        ISentinelClient sentinel = GetRequiredService<ISentinelClient>();
        IReadOnlyList<HostReport> reports = await sentinel.GetHostReportsAsync(default, true);
        // Sorting by host name with the default string ordering gives the table rows a stable
        // order from one run to the next.
        return reports.OrderBy(r => r.Host).ToList();
    }

    protected override void DisplayResource(HostReport resource) { }

    protected override void DisplayResources(IReadOnlyList<HostReport> reports)
    {
        // Returning here also keeps the width calculation below from calling Max on an empty row
        // list, which would throw.
        if (reports.Count == 0)
        {
            Logger.AsWarning("No host reports: no Warden reports to Sentinel yet.");
            return;
        }

        string[] headers = ["Host", "Collected (UTC)", "Security", "Reboot", "Profile", "Deviations", "Lynis",
            "Policy"];
        // Each row has exactly one cell per header, in the same order, because the widths and
        // Format both match cells to headers by index.
        List<string[]> rows = reports.Select(r => new[]
        {
            r.Host,
            r.CollectedAt.ToString("yyyy-MM-dd HH:mm"),
            $"{r.Updates.Security}/{r.Updates.Pending}",
            r.RebootRequired ? "required" : "-",
            r.Hardening.ProfileVersion?.ToString() ?? "none",
            r.Hardening.Deviations.Count.ToString(),
            r.Lynis?.HardeningIndex?.ToString() ?? "-",
            // What the host last adopted of the shared policy (HostReport.Maintenance).
            r.Maintenance is { } mnt ? $"{(mnt.AdoptedSerial == 0 ? "-" : mnt.AdoptedSerial.ToString())} {mnt.State}" : "not pinned"
        }).ToList();

        // Each column is as wide as its header or its longest cell. For example, a Host column
        // holding "db-1.internal" is 13 wide, and its border gets 15 dashes: one extra for the
        // space Format adds on each side.
        int[] widths = headers.Select((h, i) => Math.Max(h.Length, rows.Max(r => r[i].Length))).ToArray();
        string border = "+" + string.Join("+", widths.Select(w => new string('-', w + 2))) + "+";
        string Format(IReadOnlyList<string> cells) =>
            "| " + string.Join(" | ", cells.Select((c, i) => c.PadRight(widths[i]))) + " |";

        StringBuilder output = new();
        output.AppendLine(border);
        output.AppendLine(Format(headers));
        output.AppendLine(border);
        foreach (string[] row in rows)
            output.AppendLine(Format(row));
        output.AppendLine(border);

        Logger.AsInfo(output.ToString());
        Logger.AsInfo("Security: security updates / all pending. One host in full: `weltelio host report` on it.");
    }
}
