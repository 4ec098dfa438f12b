using System.Buffers.Binary;
using System.Formats.Asn1;
using System.Security.Cryptography;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using WelteLio.Shared.Hosts.Maintenance;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// The keyring: the keys that may sign, and how many of them must agree.
/// </summary>
public sealed class MaintenanceKeyring
{
    /// <summary>Raised on every change of the keyring.</summary>
    [JsonPropertyName("serial")]
    public long Serial { get; set; }

    [JsonPropertyName("issuedAt")]
    public DateTimeOffset IssuedAt { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>How many signers must agree.</summary>
    [JsonPropertyName("quorum")]
    public int Quorum { get; set; } = 2;

    [JsonPropertyName("keys")]
    public List<MaintenanceKey> Keys { get; set; } = [];

    /// <summary>The root's public key, as PEM.</summary>
    [JsonPropertyName("rootPublicKeyPem")]
    public string RootPublicKeyPem { get; set; } = string.Empty;
}

/// <summary>
/// One signer of a keyring: a software (ECDSA P-256) key or a hardware one
/// (FIDO2/WebAuthn). <see cref="Kind"/> says which one a record is.
/// </summary>
public sealed class MaintenanceKey
{
    /// <summary>The software key: an ECDSA P-256 key.</summary>
    public const string EcdsaP256 = "ecdsa-p256";

    /// <summary>The hardware key: a FIDO2/WebAuthn credential.</summary>
    public const string WebAuthnKind = "webauthn";

    /// <summary>
    /// Whose key this is. Absent, the Name stands in for it (see <see cref="Person"/>).
    /// </summary>
    [JsonPropertyName("owner")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Owner { get; set; }

    /// <summary>
    /// The passkey's credential id. Set for a webauthn key, absent for a software key.
    /// </summary>
    [JsonPropertyName("credentialId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? CredentialId { get; set; }

    /// <summary>
    /// The FIDO2 relying party the passkey was made under (e.g. "keeper.example.org"). Set with
    /// <see cref="Origin"/> for a webauthn key, absent for a software key.
    /// </summary>
    [JsonPropertyName("rpId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? RpId { get; set; }

    /// <summary>
    /// The browser origin the ceremony ran under (e.g. https://keeper.example.org). Set with
    /// <see cref="RpId"/> for a webauthn key, absent for a software key.
    /// </summary>
    [JsonPropertyName("origin")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Origin { get; set; }

    /// <summary>
    /// Whether the origin may speak for the relying party: its host must be the rpId or a
    /// host under it, over https (or http://localhost). Null when it may, the reason when
    /// it may not.
    /// </summary>
    public static string? OriginProblem(string? origin, string? rpId)
    {
        if (string.IsNullOrWhiteSpace(rpId) || string.IsNullOrWhiteSpace(origin))
        {
            return "A passkey needs an RP id and an origin.";
        }
        if (!Uri.TryCreate(origin, UriKind.Absolute, out var uri) || uri.GetLeftPart(UriPartial.Authority) != origin)
        {
            return $"'{origin}' isn't an origin (scheme://host[:port], no path, no trailing slash).";
        }
        // A browser makes passkeys under https only (and http://localhost).
        var overHttp = uri.Host == "localhost";
        // Plain http is accepted only when the host is localhost.
        if (uri.Scheme != Uri.UriSchemeHttps && (!overHttp || uri.Scheme != Uri.UriSchemeHttp))
        {
            return $"'{origin}' isn't https: a browser makes passkeys on https only (and http://localhost).";
        }
        // Host matching is ordinal and case-sensitive. A suffix must start with a dot, so
        // "evil-a.org" does not match the rpId "a.org".
        if (!string.Equals(uri.Host, rpId, StringComparison.Ordinal)
            && !uri.Host.EndsWith("." + rpId, StringComparison.Ordinal))
        {
            return $"The RP id '{rpId}' isn't the host of {origin} or a domain above it.";
        }
        return null;
    }

    /// <summary>
    /// The person the record names (the Owner, else the Name), trimmed and lowercased,
    /// so two spellings of one name count as one person.
    /// </summary>
    [JsonIgnore]
    public string Person => (string.IsNullOrWhiteSpace(Owner) ? Name : Owner).Trim().ToLowerInvariant();

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>What the record holds: <see cref="EcdsaP256"/> or <see cref="WebAuthnKind"/>.</summary>
    [JsonPropertyName("kind")]
    public string Kind { get; set; } = EcdsaP256;

    /// <summary>
    /// The public key, as PEM.
    /// </summary>
    [JsonPropertyName("publicKeyPem")]
    public string PublicKeyPem { get; set; } = string.Empty;

    [JsonPropertyName("addedAt")]
    public DateTimeOffset AddedAt { get; set; } = DateTimeOffset.UtcNow;
}

/// <summary>
/// An order from the keeping to its hosts: which hosts, what action, why, and how
/// long it is valid.
/// </summary>
public sealed class MaintenanceOrder
{
    /// <summary>Run updates in the mode recorded on the order.</summary>
    public const string Updates = "updates";

    /// <summary>Reboot the named hosts.</summary>
    public const string Reboot = "reboot";

    /// <summary>Restart a module's units, named by the module's key.</summary>
    public const string RestartService = "restart-service";

    /// <summary>The system check on the named hosts.</summary>
    public const string Lynis = "lynis";

    /// <summary>Put back what a host had before its last hardening.</summary>
    public const string HardeningRollback = "hardening-rollback";

    /// <summary>
    /// Upgrade one Debian package on the named hosts: the <c>package</c> field names it,
    /// checked against <see cref="OrderGuards"/>.
    /// </summary>
    public const string PackageUpgrade = "package-upgrade";

    /// <summary>Remove one Debian package on the named hosts; a protected package is
    /// refused.</summary>
    public const string PackageRemove = "package-remove";

    /// <summary>Stop one systemd unit on the named hosts.</summary>
    public const string UnitStop = "unit-stop";

    /// <summary>Stop a unit and keep it from starting at the next boot.</summary>
    public const string UnitDisable = "unit-disable";

    /// <summary>Block one port on the named hosts.</summary>
    public const string PortBlock = "port-block";

    /// <summary>
    /// Give a runner root powers on the named hosts for a stated number of minutes.
    /// </summary>
    public const string GrantRootRunner = "grant-root-runner";

    /// <summary>The longest grant a runner is given.</summary>
    public const int MaxGrantMinutes = 240;

    public const int MaxHosts = 50;

    public const int MaxReason = 500;

    /// <summary>
    /// The actions an order may name.
    /// </summary>
    public static readonly IReadOnlyList<string> Actions =
    [
        Updates, Reboot, RestartService, Lynis, HardeningRollback,
        PackageUpgrade, PackageRemove, UnitStop, UnitDisable, PortBlock,
        GrantRootRunner,
    ];

    /// <summary>
    /// Create uses this lifetime when none is given.
    /// </summary>
    public static readonly TimeSpan DefaultLifetime = TimeSpan.FromMinutes(60);

    /// <summary>An order lives 24 hours at most.</summary>
    public static readonly TimeSpan MaxLifetime = TimeSpan.FromHours(24);

    /// <summary>
    /// This constant isn't used in the shown code.
    /// </summary>
    public static readonly TimeSpan IssuedAhead = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Lowercase only, so an uppercase hex id fails.
    /// </summary>
    private static readonly Regex IdPattern = new("^[0-9a-f]{32}$");
    /// <summary>
    /// Each label is 1 to 63 characters, lowercase, and cannot start or end with a hyphen.
    /// Wildcards and underscores are rejected.
    /// </summary>
    private static readonly Regex HostName = new("^[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?(\\.[a-z0-9]([a-z0-9-]{0,61}[a-z0-9])?)*$");
    // A module's key, as in X-WelteLio-Module= (no slash, no backslash, not empty).
    private static readonly Regex ModuleKey = new("^[A-Za-z0-9][A-Za-z0-9_.-]{0,63}$");

    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("issuedAt")]
    public DateTimeOffset IssuedAt { get; set; }

    [JsonPropertyName("expiresAt")]
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>The hosts the order is for, by hostname.</summary>
    [JsonPropertyName("hosts")]
    public List<string> Hosts { get; set; } = [];

    /// <summary>
    /// Whether the order needs the keyring's quorum: a hardening rollback does.
    /// </summary>
    [JsonIgnore]
    public bool NeedsQuorum => Action == HardeningRollback;

    /// <summary>The actions that need the quorum on a host where the Sentinel runs:
    /// removing a package and disabling a unit.</summary>
    [JsonIgnore]
    public bool NeedsQuorumWhereSentinelRuns =>
        Action is PackageRemove or UnitDisable;

    /// <summary>
    /// A hardening rollback always needs quorum. Package removal and unit disabling need it only on
    /// a sentinel host.
    /// </summary>
    public bool NeedsQuorumOn(bool sentinelHost) =>
        NeedsQuorum || (sentinelHost && NeedsQuorumWhereSentinelRuns);

    /// <summary>Whether the named host is one of the order's hosts.</summary>
    public bool Names(string host) =>
        Hosts.Any(h => string.Equals(h, host, StringComparison.OrdinalIgnoreCase));

    /// <summary>128 random bits, lowercase hex.</summary>
    public static string NewId() => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(16));

    [JsonPropertyName("action")]
    public string Action { get; set; } = string.Empty;

    /// <summary>For action updates: "security" or "all"; absent otherwise.</summary>
    [JsonPropertyName("mode")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Mode { get; set; }

    /// <summary>For action restart-service: the module's key (its
    /// X-WelteLio-Module= value, not a unit name); absent otherwise.</summary>
    [JsonPropertyName("service")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Service { get; set; }

    /// <summary>
    /// The package-upgrade and package-remove target, lowercased; absent otherwise.
    /// </summary>
    [JsonPropertyName("package")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Package { get; set; }

    /// <summary>The unit-stop and unit-disable target, with its unit suffix; absent
    /// otherwise.</summary>
    [JsonPropertyName("unit")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Unit { get; set; }

    /// <summary>The port-block target, 1 to 65535; absent otherwise.</summary>
    [JsonPropertyName("port")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Port { get; set; }

    /// <summary>The grant-root-runner target: the runner's own name (its unit is
    /// weltelio-&lt;runner&gt;.service); absent otherwise.</summary>
    [JsonPropertyName("runner")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Runner { get; set; }

    /// <summary>The grant-root-runner time in minutes, 1 to
    /// <see cref="MaxGrantMinutes"/>; absent otherwise.</summary>
    [JsonPropertyName("minutes")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public int? Minutes { get; set; }

    [JsonPropertyName("reason")]
    public string Reason { get; set; } = string.Empty;

    /// <summary>
    /// A new order with a fresh id, valid from now for the lifetime given (an hour by
    /// default); hosts are trimmed, lowercased and named once.
    /// </summary>
    public static MaintenanceOrder Create(
        IEnumerable<string> hosts,
        string action,
        string? mode,
        string? service,
        string reason,
        DateTimeOffset now,
        TimeSpan? lifetime = null,
        OrderTarget? target = null) => new()
    {
        Id = NewId(),
        IssuedAt = now,
        ExpiresAt = now + (lifetime ?? DefaultLifetime),
        Hosts = hosts.Select(h => h.Trim().ToLowerInvariant()).Where(h => h.Length > 0).Distinct().ToList(),
        Action = action.Trim(),
        Mode = string.IsNullOrWhiteSpace(mode)
            ? (action.Trim() == Updates ? "security" : null)
            : mode.Trim(),
        Service = string.IsNullOrWhiteSpace(service) ? null : service.Trim(),
        Package = string.IsNullOrWhiteSpace(target?.Package) ? null : target!.Package!.Trim().ToLowerInvariant(),
        Unit = string.IsNullOrWhiteSpace(target?.Unit) ? null : OrderGuards.WithSuffix(target!.Unit!.Trim()),
        Port = target?.Port,
        Runner = string.IsNullOrWhiteSpace(target?.Runner) ? null : target!.Runner!.Trim(),
        Minutes = target?.Minutes,
        Reason = reason.Trim(),
    };

    /// <summary>What is wrong with the order; empty when nothing is.</summary>
    public IReadOnlyList<string> Problems()
    {
        var problems = new List<string>();

        if (!IdPattern.IsMatch(Id))
        {
            problems.Add("id must be 32 lowercase hex characters (128 random bits)");
        }

        // Only the length of the validity window is checked here, not how it relates to the
        // current time.
        if (ExpiresAt <= IssuedAt)
        {
            problems.Add("expiresAt must lie after issuedAt");
        }
        else if (ExpiresAt - IssuedAt > MaxLifetime)
        {
            problems.Add("an order lives 24 hours at most");
        }

        if (Hosts.Count == 0)
        {
            problems.Add("an order names its hosts");
        }

        if (Hosts.Count > MaxHosts)
        {
            problems.Add($"an order names {MaxHosts} hosts at most");
        }

        // The set is case-insensitive, but Create has already lowercased hosts. A hand-built order
        // with "A" and "a" is still reported as a duplicate.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var host in Hosts)
        {
            // No wildcards, no groups: an order names its hosts.
            if (!HostName.IsMatch(host.ToLowerInvariant()))
            {
                problems.Add($"'{host}' isn't a hostname (no wildcards, no groups: an order names its hosts)");
            }
            else if (!seen.Add(host))
            {
                problems.Add($"'{host}' is named twice");
            }
        }

        if (!Actions.Contains(Action))
        {
            problems.Add($"'{Action}' is no action of Warden's ({string.Join(", ", Actions)})");
        }

        // A null mode on an updates order is reported too, with empty quotes.
        if (Action == Updates && Mode is not ("security" or "all"))
        {
            problems.Add($"updates are security or all, not '{Mode}'");
        }
        if (Action != Updates && Mode is not null)
        {
            problems.Add("mode is for updates only");
        }

        if (Action == RestartService)
        {
            // A module's key, not a unit name.
            if (Service is null || !ModuleKey.IsMatch(Service))
            {
                problems.Add($"restart-service names a module (X-WelteLio-Module=), not '{Service}'");
            }
        }
        if (Action != RestartService && Service is not null)
        {
            problems.Add("service is for restart-service only");
        }

        // Action-specific fields are checked before the reason, which sets the order the problems
        // appear in.
        ParameterProblems(problems);

        if (string.IsNullOrWhiteSpace(Reason))
        {
            problems.Add("an order says why (reason): for the audit and the report");
        }
        else if (Reason.Length > MaxReason)
        {
            problems.Add($"the reason is {MaxReason} characters at most");
        }

        return problems;
    }

    /// <summary>
    /// The checks of the action's own fields: each is set for its action only, and
    /// holds a valid value there.
    /// </summary>
    private void ParameterProblems(List<string> problems)
    {
        if (Action is PackageUpgrade or PackageRemove)
        {
            if (Package is null || !OrderGuards.IsPackageName(Package))
            {
                problems.Add($"{Action} names a Debian package (lowercase letters, digits, '+', '-', '.'), not '{Package}'");
            }
            else if (Action == PackageRemove && OrderGuards.ProtectedPackage(Package) is { } packageReason)
            {
                problems.Add($"{Package} is not removed by an order: {packageReason}");
            }
        }
        else if (Package is not null)
        {
            problems.Add("package is for package-upgrade and package-remove only");
        }

        if (Action is UnitStop or UnitDisable)
        {
            if (Unit is null || !OrderGuards.IsUnitName(Unit))
            {
                problems.Add($"{Action} names a systemd unit (name.service, .socket or .timer), not '{Unit}'");
            }
            else if (OrderGuards.ProtectedUnit(Unit) is { } unitReason)
            {
                problems.Add($"{Unit} is not stopped by an order: {unitReason}");
            }
        }
        else if (Unit is not null)
        {
            problems.Add("unit is for unit-stop and unit-disable only");
        }

        if (Action == PortBlock)
        {
            // A null port falls under the same message as an out-of-range port.
            if (Port is null or < 1 or > 65535)
            {
                problems.Add($"port-block names a port, 1 to 65535, not '{Port}'");
            }
        }
        else if (Port is not null)
        {
            problems.Add("port is for port-block only");
        }

        if (Action == GrantRootRunner)
        {
            if (Runner is null || !OrderGuards.IsRunnerName(Runner))
            {
                problems.Add("grant-root-runner names a runner by its service name (weltelio-<runner>.service), not '" + Runner + "'");
            }
            // Both the runner and the minutes are checked, so one order can report two problems.
            if (Minutes is null or < 1 or > MaxGrantMinutes)
            {
                problems.Add($"grant-root-runner lasts 1 to {MaxGrantMinutes} minutes, not '{Minutes}'");
            }
        }
        else
        {
            if (Runner is not null) problems.Add("runner is for grant-root-runner only");
            if (Minutes is not null) problems.Add("minutes is for grant-root-runner only");
        }
    }

    /// <summary>The order in the one short line every confirmation shows.</summary>
    public string Describe()
    {
        // Actions without a target field show only their name.
        var what = Action switch
        {
            Updates => $"updates ({Mode})",
            RestartService => $"restart-service {Service}",
            PackageUpgrade or PackageRemove => $"{Action} {Package}",
            UnitStop or UnitDisable => $"{Action} {Unit}",
            PortBlock => $"port-block {Port}",
            GrantRootRunner => $"grant-root-runner {Runner} for {Minutes} min",
            _ => Action,
        };
        // Hosts appear in stored order, which is the order given to Create after removing
        // duplicates.
        return $"{what} on {string.Join(", ", Hosts)}";
    }
}
