/*
 * Finds Warden's unix socket, asks it for its host report over HTTP and prints the report as JSON
 * or as log sections. WardenSocketAsync takes the socket directory from the warden service's own
 * config (`storage:path`) and falls back to the CLI's data directory. The HttpClient's
 * ConnectCallback dials that socket for every request, so the base URI's host is never resolved.
 * Problems the user can act on (no warden service, missing socket, denied access, no report
 * collected yet) become UserErrorException. Print is internal and static and works only from the
 * HostReport it is given.
 */
using System.CommandLine;
using System.IO;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Models.Hosts;

namespace WelteLio.CLI.Commands.Host;

/// <summary>
/// <c>weltelio host report</c> - what this host's Warden found: asks Warden over its unix socket (to be installed as a <c>warden --privileged</c>
/// service) and prints it. Root, like the rest of <c>host</c>.
/// </summary>
public class HostReportCommand : BaseCommand
{
    /// <summary>
    /// Matched case-insensitively against each service's Module, and also the subdirectory under
    /// the data root that holds `warden.sock`.
    /// </summary>
    private const string WardenModule = "warden";

    public HostReportCommand() : base("report", "What this host's Warden found: updates, reboot, deviations from the profile")
    {
        Add(new OutputOption());
    }

    protected override async Task ExecuteAsync()
    {
        var socket = await WardenSocketAsync();
        // Checked up front so a stopped Warden gives a readable hint instead of a connect
        // exception from inside the HTTP stack.
        if (!File.Exists(socket))
        {
            throw new UserErrorException(
                $"Warden isn't running here ({socket} is missing): `weltelio service start <warden service>`.");
        }
        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (_, cancellationToken) =>
            {
                // Each connection the handler opens goes to the unix socket instead of TCP; with
                // ownsSocket true, disposing the stream closes the socket too.
                var unix = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.IP);
                await unix.ConnectAsync(new UnixDomainSocketEndPoint(socket), cancellationToken);
                return new NetworkStream(unix, ownsSocket: true);
            }
        };
        // "warden" in the base address only fills the request's Host header, since ConnectCallback
        // replaces name resolution; the 10-second timeout bounds a hung Warden.
        using var http = new HttpClient(handler) { BaseAddress = new Uri("http://warden"), Timeout = TimeSpan.FromSeconds(10) };
        HttpResponseMessage response;
        try
        {
            // Only an access-denied socket error becomes the root hint; any other failure, a
            // timeout included, propagates unchanged.
            response = await http.GetAsync("/report");
        }
        catch (HttpRequestException exception) when (
            exception.InnerException is SocketException { SocketErrorCode: SocketError.AccessDenied })
        {
            throw new UserErrorException($"No access to {socket}: run this as root.");
        }
        using (response)
        {
            // 503 is how Warden says no report exists yet, so it is handled before
            // EnsureSuccessStatusCode would turn it into a generic error.
            if (response.StatusCode == HttpStatusCode.ServiceUnavailable)
            {
                throw new UserErrorException("Warden has collected no report yet - it does on its start, give it a minute.");
            }
            response.EnsureSuccessStatusCode();
            // A JSON `null` body deserializes to null and is treated as a system error, not a user
            // one.
            var report = await response.Content.ReadFromJsonAsync<HostReport>()
                ?? throw new SystemErrorException("Warden sent an empty report.");
            if (JsonOutput)
            {
                WriteJson(report);
            }
            else
            {
                Print(report);
            }
        }
    }

    /// <summary>Warden's socket: the module's own config (it runs privileged) says where its data lives.</summary>
    private async Task<string> WardenSocketAsync()
    {
        // The first service whose module is warden is used; any further warden services are
        // ignored.
        var service = (await GetRequiredService<IServiceService>().GetServicesAsync())
            .FirstOrDefault(s => string.Equals(s.Module, WardenModule, StringComparison.OrdinalIgnoreCase))
            ?? throw new UserErrorException("No Warden on this host: `weltelio module install warden`, then `weltelio service create warden --module warden --privileged`.");
        string? root = null;
        // The config must both be named and exist on disk; otherwise root stays null and the CLI's
        // data directory is used.
        if (service.ConfigPath is not null && File.Exists(service.ConfigPath))
        {
            root = YamlConfigEditor.Get(await File.ReadAllTextAsync(service.ConfigPath), "storage:path");
        }
        // E.g. `storage:path: /srv/data` gives /srv/data/warden/warden.sock.
        return Path.Combine(root ?? GetRequiredService<IStorageService>().GetDataDirectory().FullName, WardenModule, "warden.sock");
    }

    internal static void Print(HostReport report)
    {
        // Negative when CollectedAt lies ahead of this clock; that also prints "just now", being
        // below one minute.
        var age = DateTimeOffset.UtcNow - report.CollectedAt;
        // Days are formatted with F0, so 108000 seconds (1.25 days) prints as "up 1 days".
        LogMessage.AsInfo($"{report.Host} - {report.Os ?? "unknown OS"}, kernel {report.Kernel ?? "?"}, up {TimeSpan.FromSeconds(report.UptimeSeconds).TotalDays:F0} days");
        LogMessage.AsInfo($"  collected {report.CollectedAt:yyyy-MM-dd HH:mm} UTC ({(age.TotalMinutes < 1 ? "just now" : $"{age.TotalMinutes:F0} min ago")}) by Warden {report.WardenVersion ?? "?"}");

        LogMessage.AsInfo("Updates");
        // Built once and logged at warning level only when security updates are pending, then with
        // their package names appended.
        var updates = $"  {report.Updates.Pending} pending, {report.Updates.Security} of them security";
        if (report.Updates.Security > 0)
        {
            LogMessage.AsWarning($"{updates}: {string.Join(", ", report.Updates.SecurityPackages)}");
        }
        else
        {
            LogMessage.AsInfo(updates);
        }
        // The unattended-upgrades time is only shown alongside a known package-list time; without
        // one neither is printed.
        if (report.Updates.ListsUpdatedAt is { } lists)
        {
            LogMessage.AsInfo($"  package lists from {lists:yyyy-MM-dd HH:mm}" +
                (report.Updates.LastUnattendedRunAt is { } run ? $", unattended-upgrades last ran {run:yyyy-MM-dd HH:mm}" : ""));
        }
        if (report.RebootRequired)
        {
            // The reboot warning lists what asked for it only when that list is non-empty.
            LogMessage.AsWarning("  reboot required" + (report.RebootRequiredBy.Count > 0 ? $" by {string.Join(", ", report.RebootRequiredBy)}" : ""));
        }

        LogMessage.AsInfo("Hardening");
        // A null ProfileVersion means hardening was never applied; a profile with no deviations is
        // shown as a success.
        if (report.Hardening.ProfileVersion is null)
        {
            LogMessage.AsWarning("  not applied (`weltelio host harden`)");
        }
        else if (report.Hardening.Deviations.Count == 0)
        {
            LogMessage.AsSuccess($"  profile {report.Hardening.ProfileVersion}, as applied");
        }
        else
        {
            LogMessage.AsWarning($"  profile {report.Hardening.ProfileVersion}, {report.Hardening.Deviations.Count} deviation(s):");
            foreach (var deviation in report.Hardening.Deviations)
            {
                LogMessage.AsWarning($"    {deviation}");
            }
        }

        // Lynis results are optional and print under the Hardening heading; a missing index shows
        // as "?".
        if (report.Lynis is { } lynis)
        {
            LogMessage.AsInfo($"  Lynis: index {lynis.HardeningIndex?.ToString() ?? "?"}, {lynis.Warnings} warning(s), {lynis.Suggestions} suggestion(s)" +
                (lynis.RanAt is { } ran ? $", {ran:yyyy-MM-dd}" : ""));
        }

        LogMessage.AsInfo("Maintenance");
        // Without a maintenance section, the host only reports.
        if (report.Maintenance is not { } maintenance)
        {
            LogMessage.AsInfo("  no maintenance root pinned: Warden only reports");
        }
        else
        {
            // Serial 0 means none: the policy shows "-" and the adopted serial "none", while the
            // keyring serial is printed as is.
            var line = $"  {maintenance.State}: policy {(maintenance.PolicySerial == 0 ? "-" : maintenance.PolicySerial.ToString())}, " +
                $"adopted {(maintenance.AdoptedSerial == 0 ? "none" : maintenance.AdoptedSerial.ToString())}" +
                (maintenance.AdoptedAt is { } adopted ? $" at {adopted:yyyy-MM-dd HH:mm}" : "") +
                $", keyring {maintenance.KeyringSerial}";
            // Only these two states are logged as warnings; any other state is plain info.
            if (maintenance.State is "failed" or "refused")
            {
                LogMessage.AsWarning(line);
            }
            else
            {
                LogMessage.AsInfo(line);
            }
            if (maintenance.LastUpdatesAt is { } lastUpdates)
            {
                LogMessage.AsInfo($"  updates last applied {lastUpdates:yyyy-MM-dd HH:mm}" +
                    (maintenance.LastRebootAt is { } lastReboot ? $", rebooted {lastReboot:yyyy-MM-dd HH:mm}" : ""));
            }
            if (!string.IsNullOrEmpty(maintenance.Message))
            {
                LogMessage.AsInfo($"  {maintenance.Message}");
            }
        }

        // An empty port list prints "nothing" rather than an empty line.
        LogMessage.AsInfo("Listening beyond loopback: " + (report.ListeningPorts.Count == 0 ? "nothing" : string.Join(", ", report.ListeningPorts)));

        LogMessage.AsInfo("Services");
        foreach (var service in report.Services)
        {
            // Name, module and version are left-aligned in 20, 10 and 12 columns; unsandboxed
            // services get a suffix.
            LogMessage.AsInfo($"  {service.Name,-20} {service.Module,-10} {service.Version,-12} {(service.Active ? "running" : "stopped")}" +
                (service.Sandboxed ? "" : ", no sandbox"));
        }

        // Whatever Warden couldn't collect comes last, one warning per entry.
        foreach (var problem in report.Errors)
        {
            LogMessage.AsWarning($"Couldn't find out: {problem}");
        }
    }
}
