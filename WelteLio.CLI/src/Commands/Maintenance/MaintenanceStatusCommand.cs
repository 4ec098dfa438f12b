/*
 * Builds a maintenance status report from the keyring and policy documents, the host reports and
 * the order records fetched through the sentinel client. Each host the policy's groups list gets a
 * row with its report's state, and hosts that report but fall in no group follow with no group.
 * OrderStates turns each order record into one row per host. The combined Status is written as
 * JSON when JsonOutput is set, otherwise as log lines with text tables built by Table.
 */
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WelteLio.CLI.Options;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Services.Sentinel;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Maintenance
{
   /// <summary>The published policy, where each host stands with it, and the orders.</summary>
   public class MaintenanceStatusCommand : BaseCommand
   {
      public MaintenanceStatusCommand() : base("status", "The published policy, where each host stands with it, and the orders")
      {
         Add(new OutputOption());
      }

      /// <summary>
      /// Every order record as (Id, Action, Host, State, ExpiresAt,
      /// Reason, At, Message) – one row per host.
      /// </summary>
      public static List<OrderState> OrderStates(IEnumerable<MaintenanceOrderRecord> records, DateTimeOffset now)
      {
         var states = new List<OrderState>();
         foreach (var record in records)
         {
            var order = record.Order();
            // The action label for "updates" gets its mode in parentheses, and the one for
            // "restart-service" gets the service name after a space; any other action keeps its
            // own text.
            var action = order.Action is "updates" ? $"updates ({order.Mode})" : order.Action is "restart-service" ? $"restart-service {order.Service}" : order.Action;
            // The state is worked out against the given time, so the same record can read
            // differently on a later call; a null outcome leaves At and Message null.
            foreach (var (host, state, outcome) in record.OnHosts(now))
               states.Add(new OrderState(record.Id, action, host, state, order.ExpiresAt, order.Reason, outcome?.At, outcome?.Message));
         }
         return states;
      }

      /// <summary>
      /// One host's standing against the policy: its group, the state and
      /// serial from its report, when it reported, and the report's message.
      /// </summary>
      public sealed record HostState(string Host, string? Group, string State, long AdoptedSerial, DateTimeOffset? ReportedAt, string? Message);

      public sealed record OrderState(string Id, string Action, string Host, string State, DateTimeOffset ExpiresAt, string Reason, DateTimeOffset? At, string? Message);

      public sealed record Status(long? KeyringSerial, long? PolicySerial, IReadOnlyList<HostState> Hosts, IReadOnlyList<OrderState> Orders);

      protected override async Task ExecuteAsync()
      {
         var sentinelClient = GetRequiredService<ISentinelClient>();
         var keyring = (await sentinelClient.GetMaintenanceDocumentAsync("keyring"))?.Read<MaintenanceKeyring>();
         var policy = (await sentinelClient.GetMaintenanceDocumentAsync("policy"))?.Read<MaintenancePolicy>();
         // Host keys compare without case, so the lookup below matches a policy name in any case;
         // two reports whose hosts differ only by case make ToDictionary throw.
         var reports = (await sentinelClient.GetHostReportsAsync(default, true))
            .ToDictionary(r => r.Host, StringComparer.OrdinalIgnoreCase);
         var orders = OrderStates(await sentinelClient.GetMaintenanceOrderRecordsAsync(), DateTimeOffset.UtcNow);

         var hosts = new List<HostState>();
         // A host named in two groups yields one row per group.
         foreach (var (group, host) in (policy?.Groups ?? new List<PolicyGroup>()).SelectMany(g => g.Hosts.Select(h => (g.Name, h))))
         {
            var report = reports.GetValueOrDefault(host);
            // With no report the state is "no report"; with a report but no maintenance state it
            // is "not pinned". A missing serial becomes 0, which the table prints as "-".
            hosts.Add(new HostState(host, group, report?.Maintenance?.State ?? (report == null ? "no report" : "not pinned"),
               report?.Maintenance?.AdoptedSerial ?? 0, report?.CollectedAt, report?.Maintenance?.Message));
         }
         // A host reporting that no policy group names still shows, under no group.
         foreach (var report in reports.Values.Where(r => policy?.GroupOf(r.Host) is null or < 0))
            hosts.Add(new HostState(report.Host, null, report.Maintenance?.State ?? "not pinned", report.Maintenance?.AdoptedSerial ?? 0, report.CollectedAt, report.Maintenance?.Message));

         var status = new Status(keyring?.Serial, policy?.Serial, hosts, orders);
         if (JsonOutput)
         {
            WriteJson(status);
            return;
         }

         LogMessage.AsInfo(keyring == null ? "No keyring published." : $"Keyring {keyring.Serial}: {keyring.Keys.Count} key(s), quorum {keyring.Quorum}");
         if (policy == null)
            LogMessage.AsInfo("No policy published.");
         else
            MaintenanceFiles.Print(policy);

         // Table takes the longest cell of each column and throws on an empty row list, so it is
         // called only when rows exist.
         if (hosts.Count > 0)
            LogMessage.AsInfo(Table(
               new[] { "Host", "Group", "State", "Adopted", "Reported (UTC)", "Message" },
               hosts.Select(h => new[] { h.Host, h.Group ?? "-", h.State, h.AdoptedSerial == 0 ? "-" : h.AdoptedSerial.ToString(), h.ReportedAt?.ToString("yyyy-MM-dd HH:mm") ?? "-", h.Message ?? "" }).ToList()));

         // This early return also keeps Table from getting an empty order list.
         if (orders.Count == 0)
         {
            LogMessage.AsInfo("No orders (open, or of the last week).");
            return;
         }

         LogMessage.AsInfo("Orders:");
         LogMessage.AsInfo(Table(
            new[] { "Order", "Action", "Host", "State", "Expires (UTC)", "At (UTC)", "Reason / message" },
            orders.Select(o => new[] { o.Id[..Math.Min(8, o.Id.Length)], o.Action, o.Host, o.State, o.ExpiresAt.ToString("yyyy-MM-dd HH:mm"), o.At?.ToString("yyyy-MM-dd HH:mm") ?? "-", o.Message is { Length: > 0 } ? $"{o.Reason} / {o.Message}" : o.Reason }).ToList()));
      }

      private static string Table(string[] columns, List<string[]> rows)
      {
         // Each column is as wide as its header or its longest cell, whichever is longer. For
         // example, "Host" (4) and the cells "a" and "web01" give 5. Every row needs at least as
         // many cells as there are headers.
         var widths = columns.Select((c, i) => Math.Max(c.Length, rows.Max(r => r[i].Length))).ToArray();
         // Only the first character of fill is used. With widths 4 and 5 this gives
         // "+------+-------+", because each column spans its width plus two.
         string Line(string left, string fill) => left + string.Join("+", widths.Select(w => new string(fill[0], w + 2))) + "+";
         // Each cell is padded to its column width. The leading "| ", the " | " separators and the
         // trailing " |" add two characters per column, so the rows line up with the borders.
         string Row(IReadOnlyList<string> cells) => "| " + string.Join(" | ", cells.Select((c, i) => c.PadRight(widths[i]))) + " |";

         var table = new StringBuilder();
         table.AppendLine(Line("+", "-")).AppendLine(Row(columns)).AppendLine(Line("+", "-"));
         foreach (var row in rows)
            table.AppendLine(Row(row));
         table.AppendLine(Line("+", "-"));
         return table.ToString();
      }
   }
}
