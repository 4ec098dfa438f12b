using System.Text.RegularExpressions;
using WelteLio.Shared.Models.Hosts;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// For each host it weighs what its report shows against the policy, then recommends: security
/// updates now, a reboot, a service restart, a Lynis audit, hardening again, a group, an updates
/// mode. It proposes an order or a new policy serial, never signing one.
/// </summary>
public static class HostRecommendations
{
    public const string SecurityUpdates = "security-updates";
    public const string Reboot = "reboot";
    public const string RestartService = "restart-service";
    public const string Lynis = "lynis";
    public const string HardeningAgain = "hardening-again";
    public const string AddToGroup = "add-to-group";
    public const string UpdatesMode = "updates-mode";

    /// <summary>The window proposed when a policy that lets security updates in names none.</summary>
    public const string DefaultWindow = "daily 02:00-04:00";

    /// <summary>How many names a finding shows before it says "and N more".</summary>
    private const int PackagesNamed = 5;

    /// <summary>How long security updates may wait for the policy's next window; past that, installing them now is recommended.</summary>
    public static readonly TimeSpan SecurityUpdatesMaxWait = TimeSpan.FromHours(24);

    /// <summary>How long a reboot's updates may wait for it.</summary>
    public static readonly TimeSpan RebootMaxWait = TimeSpan.FromDays(3);

    /// <summary>How old the last Lynis audit may be before another is recommended.</summary>
    public static readonly TimeSpan LynisMaxAge = TimeSpan.FromHours(48);

    /// <summary>How old a host's report may be and still shape a recommendation.</summary>
    public static readonly TimeSpan ReportFreshFor = TimeSpan.FromHours(1);

    /// <summary>The life a proposed policy is given.</summary>
    public static readonly TimeSpan ProposedPolicyLifetime = TimeSpan.FromDays(90);

    /// <summary>
    /// An apt package name, the only kind the finding is rendered from. The detail is interpolated
    /// into admitted text and one odd character in a package's name would break the panel's
    /// admission.
    /// </summary>
    private static readonly Regex PackageName = new("^[a-z0-9][a-z0-9.+:~-]{0,99}$");

    /// <summary>A module's key, the <c>[A-Za-z0-9_.-]{1,64}</c> the admitted restart-service order names.</summary>
    private static readonly Regex ModuleKey = new("^[A-Za-z0-9][A-Za-z0-9_.-]{0,63}$");

    /// <summary>
    /// Every host's recommendations, hosts ordered by name. Fresh reports only; a host whose
    /// report is older than <see cref="ReportFreshFor"/> gets none.
    /// </summary>
    public static List<HostRecommendation> For(IReadOnlyCollection<HostReport> reports,
                                              MaintenancePolicy? policy, IReadOnlyCollection<MaintenanceOrderRecord> orders,
                                              DateTimeOffset now)
    {
        // Sentinel hosts are gathered from every report up front, so a single host's group
        // placement can see which groups already hold a Sentinel.
        var sentinelHosts = reports.Where(RunsSentinel).Select(r => r.Host.ToLowerInvariant()).ToHashSet();
        return reports.OrderBy(r => r.Host, StringComparer.OrdinalIgnoreCase)
                      .SelectMany(r => ForHost(r, policy, orders, now, sentinelHosts))
                      .ToList();
    }

    /// <summary>One host's recommendations.</summary>
    public static List<HostRecommendation> ForHost(HostReport report, MaintenancePolicy? policy,
                                                   IReadOnlyCollection<MaintenanceOrderRecord> orders,
                                                   DateTimeOffset now, IReadOnlySet<string>? sentinelHosts = null)
    {
        var gathered = new List<HostRecommendation>();
        // A blank host name or a report older than ReportFreshFor yields an empty list rather than
        // a recommendation built on stale state.
        if (string.IsNullOrWhiteSpace(report.Host) || now - report.CollectedAt > ReportFreshFor)
            return gathered;
        // Hosts are compared in lowercase throughout: order lookups, outcome keys, ids and group
        // membership all rely on it.
        var host = report.Host.ToLowerInvariant();
        bool Open(string action) => HasOpenOrder(orders, host, action, now);

        // -1 stands for no policy or a host in no group; rules 1, 5, 6 and 7 branch on it being
        // negative.
        var group = policy?.GroupOf(host) ?? -1;

        // 1 — security updates now.
        if (report.Updates.Security > 0 && !Open("updates"))
        {
            // A null reason means the policy's own window takes the updates within
            // SecurityUpdatesMaxWait, so nothing is recommended.
            var why = WhyUpdatesWait(policy, group, now);
            if (why is not null)
                gathered.Add(new HostRecommendation
                {
                    Rule = SecurityUpdates,
                    Severity = "critical",
                    Title = $"Install {report.Updates.Security} security update(s) now",
                    Why = $"{report.Updates.Security} security update(s) pending{Packages(report.Updates.SecurityPackages)}; {why}.",
                    Order = new ProposedOrder { Action = "updates", Mode = "security" },
                });
        }

        // Without RebootRequiredSince the wait can't be measured, so no reboot is proposed even
        // when one is required.
        if (report.RebootRequired && report.RebootRequiredSince is { } since
            && now - since > RebootMaxWait && !Open(Reboot))
            gathered.Add(new HostRecommendation
            {
                Rule = Reboot,
                Severity = "warning",
                Title = "Reboot",
                Why = $"A reboot has been required since {since:yyyy-MM-dd HH:mm} UTC ({(int)(now - since).TotalDays} days)" +
                    $"{Packages(report.RebootRequiredBy, "by")}: the updates it waits for aren't in effect until then.",
                Order = new ProposedOrder { Action = Reboot },
            });

        // Only module names matching ModuleKey are proposed, since the restart-service order
        // admits no other; duplicates differing in case collapse to one, sorted for a stable list.
        foreach (var module in report.Services.Where(s => !s.Active && s.Module is not null && ModuleKey.IsMatch(s.Module))
                                             .Select(s => s.Module!).Distinct(StringComparer.OrdinalIgnoreCase)
                                             .Order(StringComparer.OrdinalIgnoreCase))
        {
            // The open-order check is per service, so an open restart for one module doesn't hide
            // another module's restart.
            if (HasOpenOrder(orders, host, RestartService, now, module))
                continue;
            // Each restart gets its own id carrying the module, because the default id of rule
            // plus host would collide between modules.
            gathered.Add(new HostRecommendation
            {
                Rule = RestartService,
                Severity = "critical",
                Id = $"{RestartService}:{host}:{module.ToLowerInvariant()}",
                Title = $"Restart {module}",
                Why = $"The WelteLio service of module {module} isn't running.",
                Order = new ProposedOrder { Action = RestartService, Service = module },
            });
        }

        // 4 — a Lynis audit, when none has run or the last one is too old.
        if (report.Lynis is { } lynis
            && (lynis.RanAt is null || now - lynis.RanAt > LynisMaxAge) && !Open(Lynis))
            gathered.Add(new HostRecommendation
            {
                Rule = Lynis,
                Severity = "info",
                Title = "Run a Lynis audit",
                Why = lynis.RanAt is { } ranAt
                    ? $"The last Lynis audit ran {ranAt:yyyy-MM-dd HH:mm} UTC, more than {LynisMaxAge.TotalHours:0} hours ago."
                    : "Lynis is installed, but no audit has run yet.",
                Order = new ProposedOrder { Action = Lynis },
            });

        // Rules 5 to 7 each build a separate Next copy, so two of them on one host propose the
        // same serial independently.
        if (policy is not null)
        {
            // 5 — the host deviates from its hardening profile: one more serial of the policy,
            // which makes every host of it apply that profile again.
            if (report.Hardening.Deviations.Count > 0 && policy.Hardening is { } hardening && group >= 0)
                gathered.Add(new HostRecommendation
                {
                    Rule = HardeningAgain,
                    Severity = "critical",
                    Title = $"Apply hardening profile {hardening.Profile} again",
                    Why = $"{report.Hardening.Deviations.Count} deviation(s) from the hardening profile. Policy {policy.Serial} names profile {hardening.Profile}; a new serial of it makes every host of the policy apply it again (deviations outside the profile stay).",
                    Policy = Next(policy, now),
                });

            // 6 — a host the policy names in no group: a new serial that adds it to one.
            if (group < 0 && policy.Groups.Count > 0)
            {
                var proposed = Next(policy, now);
                // Join changes the proposed copy in place, adding the host and maybe a new group,
                // never the active policy.
                var (into, where) = Join(proposed, host, RunsSentinel(report), sentinelHosts ?? new HashSet<string>());
                gathered.Add(new HostRecommendation
                {
                    Rule = AddToGroup,
                    Severity = "warning",
                    Title = $"Add to group {into.Name}",
                    Why = $"It reports, but policy {policy.Serial} names it in no group: no update window, no reboot, no hardening reach it. {where}, it takes the policy as the group does" +
                          (policy.Hardening is not null ? $" - its hardening profile {policy.Hardening.Profile} too." : "."),
                    Policy = proposed,
                });
            }

            // 7 — in a group, but the policy's updates mode lets the pending security updates
            // not in: a new serial with mode security, and a window when none is named.
            if (group >= 0 && policy.Updates.Mode == "none" && report.Updates.Security > 0)
            {
                // Next returns a deep copy, so setting mode and window here leaves the active
                // policy untouched.
                var proposed = Next(policy, now);
                proposed.Updates.Mode = "security";
                proposed.Updates.Window ??= DefaultWindow;
                gathered.Add(new HostRecommendation
                {
                    Rule = UpdatesMode,
                    Severity = "warning",
                    Title = "Let security updates in (updates.mode: security)",
                    Why = $"{report.Updates.Security} security update(s) pending, and policy {policy.Serial} lets no update in (updates.mode: none)" +
                          (policy.Updates.Window is null ? "; the window would be daily 02:00-04:00 UTC." : $", window {policy.Updates.Window} UTC."),
                    Policy = proposed,
                });
            }
        }

        // Host and default ids are filled last so every rule above can leave them unset.
        foreach (var g in gathered)
        {
            g.Host = host;
            if (g.Id.Length == 0) g.Id = g.Rule + ":" + host;
        }
        return gathered;
    }

    /// <summary>
    /// Why security updates should not simply wait for the policy's window, or null when the
    /// policy takes them in time by itself.
    /// </summary>
    private static string? WhyUpdatesWait(MaintenancePolicy? policy, int group, DateTimeOffset now)
    {
        if (policy is null) return "no maintenance policy is published";
        if (group < 0) return $"policy {policy.Serial} names this host in no group";
        if (policy.Updates.Mode == "none") return $"policy {policy.Serial} lets no update in (updates.mode: none)";
        if (policy.Updates.UrgentImmediate) return null;
        // A window that fails to parse is treated the same as no window at all.
        if (policy.Updates.Window is not { } window || !MaintenanceWindow.TryParse(window, out var parsed))
            return $"policy {policy.Serial} names no window";
        var opens = parsed.NextOpen(now);
        return opens - now > SecurityUpdatesMaxWait
            ? $"the policy's next window opens {opens:yyyy-MM-dd HH:mm} UTC, {(int)(opens - now).TotalHours} hours from now"
            : null;
    }

    /// <summary>Whether the report names a Sentinel service.</summary>
    private static bool RunsSentinel(HostReport report)
        => report.Services.Any(s => string.Equals(s.Module, SentinelModule, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A group for a host the policy names in no group, the host added to it. Without a Sentinel
    /// group, the last group; a host running Sentinel goes into Sentinel's group; else the group
    /// before Sentinel's, or a new group ahead of it, since Sentinel's goes last and alone.
    /// </summary>
    private static (PolicyGroup Group, string Where) Join(MaintenancePolicy policy, string host,
                                                          bool runsSentinel, IReadOnlySet<string> sentinelHosts)
    {
        // Sentinel's group is found by its name or by holding any host that reports a Sentinel;
        // the first match wins.
        var named = policy.Groups.FindIndex(g => g.Name.Equals(SentinelModule, StringComparison.OrdinalIgnoreCase)
            || g.Hosts.Any(h => sentinelHosts.Contains(h.ToLowerInvariant())));
        if (named < 0)
        {
            // Groups[^1] relies on the caller's check that the policy has at least one group.
            var last = policy.Groups[^1];
            return Into(last, $"Added to the last group ({last.Name})");
        }
        if (runsSentinel) return Into(policy.Groups[named], $"It runs a Sentinel: added to Sentinel's group ({policy.Groups[named].Name})");
        if (named > 0) return Into(policy.Groups[named - 1], $"Added to the last group before Sentinel's ({policy.Groups[named - 1].Name}) - Sentinel's goes last and alone");

        // If Sentinel's group is first, a new group goes in front; the name becomes services,
        // services-2, services-3 and so on until it is unique, ignoring case.
        var name = ServicesGroup;
        for (var i = 2; policy.Groups.Any(g => g.Name.Equals(name, StringComparison.OrdinalIgnoreCase)); i++)
            name = $"{ServicesGroup}-{i}";
        var added = new PolicyGroup { Name = name };
        // Insert at 0 moves Sentinel's group to index 1, which the message below reads.
        policy.Groups.Insert(0, added);
        return Into(added, $"Added to a new group {name} before Sentinel's ({policy.Groups[1].Name}) - Sentinel's goes last and alone");

        (PolicyGroup, string) Into(PolicyGroup into, string where)
        {
            into.Hosts.Add(host);
            return (into, where);
        }
    }
    public const string ServicesGroup = "services";
    public const string SentinelModule = "sentinel";

    /// <summary>Whether an order of `action` naming the host is still open, and to that service when one is named.</summary>
    private static bool HasOpenOrder(IReadOnlyCollection<MaintenanceOrderRecord> orders, string host, string action,
                                     DateTimeOffset now, string? service = null)
    {
        foreach (var record in orders)
        {
            MaintenanceOrder order;
            // A record that can't be read or verified is skipped, so one bad record can't block
            // recommendations for every host.
            try { order = record.Order(); }
            catch (Exception ex) when (ex is System.Text.Json.JsonException or FormatException or MaintenanceSignatureException) { continue; }
            if (order.Action == action && order.Names(host) && record.StateOn(host, now) == MaintenanceOrderRecord.Open
                && (service is null || string.Equals(order.Service, service, StringComparison.OrdinalIgnoreCase)))
                return true;
        }
        return false;
    }

    /// <summary>
    /// A copy of the active policy with the next serial, issued now and expiring after
    /// <see cref="ProposedPolicyLifetime"/>. Unsigned: an operator signs it like every publish.
    /// </summary>
    public static MaintenancePolicy Next(MaintenancePolicy active, DateTimeOffset now)
    {
        // Round-tripping through JSON gives a deep copy, so nested lists like Groups and Updates
        // can be changed without touching the active policy.
        var next = System.Text.Json.JsonSerializer.Deserialize<MaintenancePolicy>(
            System.Text.Json.JsonSerializer.Serialize(active))!;
        next.Serial = active.Serial + 1;
        next.IssuedAt = now;
        next.ExpiresAt = now + ProposedPolicyLifetime;
        return next;
    }

    /// <summary>Up to <see cref="PackagesNamed"/> package names of a finding, for admitted text, behind a lead.</summary>
    private static string Packages(IReadOnlyCollection<string> packages, string lead = "")
    {
        // Names failing PackageName are dropped, yet still count toward "N more": with 8 packages,
        // 1 invalid, it shows 5 and says "and 3 more".
        var shown = packages.Where(p => PackageName.IsMatch(p)).Take(PackagesNamed).ToList();
        if (shown.Count == 0) return "";
        var more = packages.Count > shown.Count ? $" and {packages.Count - shown.Count} more" : "";
        return $" {(lead.Length > 0 ? lead + " " : "")}({string.Join(", ", shown)}{more})";
    }
}
