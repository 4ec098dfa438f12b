using System.Text.Json.Serialization;
using System.Text.RegularExpressions;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// An operator's standing instruction to every host: what to do when its agent
/// looks at the world - packages, reboots, the jail's hardening. Signed
/// (<see cref="SignedDocument"/>) by a key the host already trusts; a host
/// applies only the highest serial it has verified. Names the hosts it
/// reaches through <see cref="PolicyGroup"/>.
/// </summary>
public sealed class MaintenancePolicy
{
    /// <summary>Must climb with every document; replayed or old serials are refused.</summary>
    [JsonPropertyName("serial")]
    public long Serial { get; set; }

    /// <summary>
    /// Checked against ExpiresAt in Problems: the span must be positive and at most 366 days.
    /// </summary>
    [JsonPropertyName("issuedAt")]
    public DateTimeOffset IssuedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// Must lie after IssuedAt and within 366 days of it.
    /// </summary>
    [JsonPropertyName("expiresAt")]
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// Each hostname may sit in only one group across all groups, compared case-insensitively.
    /// </summary>
    [JsonPropertyName("groups")]
    public List<PolicyGroup> Groups { get; set; } = [];

    /// <summary>Minutes to wait, at most a week.</summary>
    [JsonPropertyName("waitMinutes")]
    public int WaitMinutes { get; set; } = 30;

    /// <summary>
    /// Mode, Reboot and Urgent are plain strings, checked in Problems against the PolicyUpdates
    /// constants.
    /// </summary>
    [JsonPropertyName("updates")]
    public PolicyUpdates Updates { get; set; } = new();

    /// <summary>
    /// The daemon's own hardening posture. Null leaves the daemon's posture
    /// alone and takes no quorum.
    /// </summary>
    [JsonPropertyName("hardening")]
    public PolicyHardening? Hardening { get; set; }

    /// <summary>
    /// Lowercase names starting with a letter or underscore, at most 32 characters in all.
    /// </summary>
    private static readonly Regex UserName = new("^[a-z_][a-z0-9_-]{0,31}$");
    /// <summary>
    /// Dot-separated labels of 1 to 63 characters, not starting or ending with a hyphen; no
    /// wildcard or slash can pass.
    /// </summary>
    private static readonly Regex HostName = new(@"^[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?(\.[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?)*$");

    /// <summary>
    /// The position of the group a host is in, or -1 when it is in none. No
    /// group wins over a wrong one: a host the policy does not name is left
    /// alone, not put under someone else's rules.
    /// </summary>
    public int GroupOf(string host) =>
        Groups.FindIndex(g => g.Hosts.Any(h => string.Equals(h, host, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Whether the document carries a capability that changes what the
    /// daemon can do - and so must reach its operators as a proposal
    /// gathering signatures, not land under the serial accepted alone.
    /// </summary>
    public bool NeedsQuorum => Hardening is not null;

    /// <summary>Humans can read a reason the document was refused, not just that it was.</summary>
    public IReadOnlyList<string> Problems(IReadOnlyCollection<int> knownProfiles)
    {
        var problems = new List<string>();
        if (Serial <= 0) problems.Add("serial must be above 0");
        if (ExpiresAt <= IssuedAt) problems.Add("expiresAt must lie after issuedAt");
        // 366 days rather than 365 so a policy issued for a full leap year still passes.
        if (ExpiresAt - IssuedAt > TimeSpan.FromDays(366)) problems.Add("a policy lives a year at most: renew it rather than sign one for ever");
        if (Groups.Count == 0) problems.Add("no groups: the policy reaches no host");
        if (WaitMinutes is < 0 or > 10080) problems.Add("waitMinutes lies between 0 and a week");

        // Case-insensitive, so "Web1" and "web1" in two groups count as a duplicate.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var g in Groups)
        {
            if (string.IsNullOrWhiteSpace(g.Name)) problems.Add("every group has a name");
            if (g.Hosts.Count == 0) problems.Add($"group '{g.Name}' names no host");
            foreach (var h in g.Hosts)
            {
                // Reject anything that could carry a wildcard or a path into a
                // group test a host might later apply.
                if (!HostName.IsMatch(h.ToLowerInvariant())) problems.Add($"'{h}' isn't a hostname (no wildcards: a policy names its hosts)");
                else if (!seen.Add(h)) problems.Add($"'{h}' is in two groups");
            }
        }

        if (Updates.Mode is not (PolicyUpdates.None or PolicyUpdates.Security or PolicyUpdates.All)) problems.Add($"updates.mode is none, security or all, not '{Updates.Mode}'");
        if (Updates.Reboot is not (PolicyUpdates.Never or PolicyUpdates.InWindow)) problems.Add($"updates.reboot is never or window, not '{Updates.Reboot}'");
        if (Updates.Window is { } w)
        {
            // Window presence is enforced only when something may happen on its own: mode none
            // with reboot never needs no window.
            if (!MaintenanceWindow.TryParse(w, out _)) problems.Add($"updates.window '{w}' isn't a window (e.g. \"daily 02:00-04:00\" or \"Sun,Wed 01:00-03:30\", UTC)");
        }
        else if (Updates.Mode != PolicyUpdates.None || Updates.Reboot != PolicyUpdates.Never) problems.Add("updates and reboots need a window: when they may happen");
        // Null is allowed: Urgent is optional and left out of the document when unset.
        if (Updates.Urgent is null or PolicyUpdates.InWindow or PolicyUpdates.Immediate) { }
        else problems.Add($"updates.urgent is {PolicyUpdates.InWindow} or {PolicyUpdates.Immediate}, not '{Updates.Urgent}'");
        // Immediate with mode none could never take anything in and would
        // read as dealt with.
        if (Updates.UrgentImmediate && Updates.Mode == PolicyUpdates.None)
            problems.Add($"updates.urgent: {PolicyUpdates.Immediate} needs updates.mode {PolicyUpdates.Security} or {PolicyUpdates.All} - with none, no update goes in");

        if (Hardening is { } hardening)
        {
            if (!knownProfiles.Contains(hardening.Profile))
                problems.Add($"hardening profile {hardening.Profile} doesn't exist here (known: {string.Join(", ", knownProfiles)})");
            foreach (var u in hardening.SshUsers.Where(u => !UserName.IsMatch(u))) problems.Add($"'{u}' isn't a user name");
            foreach (var p in hardening.AllowPorts.Where(p => p is < 1 or > 65535)) problems.Add($"{p} isn't a port");
            // An entry is refused when HardeningProfile.SshguardAddress returns null for it.
            foreach (var a in hardening.SshguardAllow.Where(a => Hosts.Hardening.HardeningProfile.SshguardAddress(a) is null)) problems.Add($"'{a}' isn't an address or network for sshguard");
        }
        // Empty means acceptable; every check runs, so one refusal lists all problems together.
        return problems;
    }
}

/// <summary>A named set of hosts the policy speaks of together.</summary>
public sealed class PolicyGroup
{
    /// <summary>How operators and statuses name it.</summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>Hostnames exactly as a host knows itself (case-insensitive, no wildcards).</summary>
    [JsonPropertyName("hosts")]
    public List<string> Hosts { get; set; } = [];
}

/// <summary>What a host may do with its own packages, and when.</summary>
public sealed class PolicyUpdates
{
    public const string None = "none", Security = "security", All = "all";
    public const string Never = "never", InWindow = "window";

    /// <summary>A value of <see cref="Urgent"/>.</summary>
    public const string Immediate = "immediate";

    /// <summary>How often a host looks for urgent updates <see cref="Urgent"/> asks for.</summary>
    public static readonly TimeSpan UrgentAtMostEvery = TimeSpan.FromHours(1);

    /// <summary>
    /// What the host works with: <see cref="None"/> leaves packages alone,
    /// <see cref="Security"/> takes only security-channel updates, <see cref="All"/>
    /// takes everything offered.
    /// </summary>
    [JsonPropertyName("mode")]
    public string Mode { get; set; } = None;

    /// <summary>
    /// Whether the host may reboot: <see cref="Never"/>, or
    /// <see cref="InWindow"/> within the window.
    /// </summary>
    [JsonPropertyName("reboot")]
    public string Reboot { get; set; } = Never;

    /// <summary><see cref="MaintenanceWindow"/> syntax (UTC); required whenever anything may happen on its own.</summary>
    [JsonPropertyName("window")]
    public string? Window { get; set; }

    /// <summary>
    /// When strictly urgent updates go in: <see cref="InWindow"/> or
    /// <see cref="Immediate"/>. Absent from the document when unset.
    /// </summary>
    [JsonPropertyName("urgent")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Urgent { get; set; }

    /// <summary>Whether <see cref="Urgent"/> is <see cref="Immediate"/>.</summary>
    [JsonIgnore]
    public bool UrgentImmediate => Urgent == Immediate;
}

/// <summary>
/// A change to what the daemon itself does - its hardening posture - which
/// needs quorum. Absent from a document leaves the posture alone; present
/// means the document asks for the posture exactly as named, never a diff.
/// </summary>
public sealed class PolicyHardening
{
    /// <summary>A profile number the host knows.</summary>
    [JsonPropertyName("profile")]
    public int Profile { get; set; }

    /// <summary>User names whose ssh access is kept open on top of the profile's rules.</summary>
    [JsonPropertyName("sshUsers")]
    public List<string> SshUsers { get; set; } = [];

    /// <summary>Ports kept open on top of the profile's rules.</summary>
    [JsonPropertyName("allowPorts")]
    public List<int> AllowPorts { get; set; } = [];

    /// <summary>Addresses or networks sshguard lets through.</summary>
    [JsonPropertyName("sshguardAllow")]
    public List<string> SshguardAllow { get; set; } = [];

    /// <summary>Whether the host's firewall is kept as it is.</summary>
    [JsonPropertyName("keepFirewall")]
    public bool KeepFirewall { get; set; }
}
