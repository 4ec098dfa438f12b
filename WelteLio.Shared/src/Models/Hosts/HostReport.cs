/*
 * Plain data classes that carry a host's report as JSON, with each wire name set explicitly by
 * JsonPropertyName so that renaming a C# property leaves the JSON unchanged. HostReport is the
 * root object, and the other classes here are nested sections within it. Every list starts empty
 * rather than null, so code that reads a newly built report can enumerate without checking for
 * null. Lynis and Maintenance are nullable sections, while Updates and Hardening start as empty
 * objects.
 */
using System.Text.Json.Serialization;
using WelteLio.Shared.Maintenance;

namespace WelteLio.Shared.Models.Hosts;

/// <summary>
/// What Warden reports to the Loom: the host's own honest self-assessment.
/// </summary>
public sealed class HostReport
{
    [JsonPropertyName("host")]
    public string Host { get; set; } = string.Empty;
    [JsonPropertyName("collectedAt")]
    public DateTimeOffset CollectedAt { get; set; } = DateTimeOffset.UtcNow;
    [JsonPropertyName("wardenVersion")]
    public string? WardenVersion { get; set; }
    [JsonPropertyName("os")]
    public string? Os { get; set; }
    [JsonPropertyName("kernel")]
    public string? Kernel { get; set; }
    [JsonPropertyName("uptimeSeconds")]
    public long UptimeSeconds { get; set; }
    [JsonPropertyName("rebootRequired")]
    public bool RebootRequired { get; set; }
    [JsonPropertyName("rebootRequiredSince")]
    public DateTimeOffset? RebootRequiredSince { get; set; }
    [JsonPropertyName("rebootRequiredBy")]
    public List<string> RebootRequiredBy { get; set; } = new();
    [JsonPropertyName("updates")]
    public HostUpdates Updates { get; set; } = new();
    /// <summary>
    /// Unlike Updates and Hardening, this section starts as null, so readers must tell a report
    /// with no Lynis data from one with zero counts.
    /// </summary>
    [JsonPropertyName("lynis")]
    public HostLynis? Lynis { get; set; }
    [JsonPropertyName("hardening")]
    public HostHardening Hardening { get; set; } = new();
    [JsonPropertyName("maintenance")]
    public HostMaintenance? Maintenance { get; set; }
    [JsonPropertyName("listeningPorts")]
    public List<int> ListeningPorts { get; set; } = new();
    [JsonPropertyName("services")]
    public List<HostService> Services { get; set; } = new();
    [JsonPropertyName("errors")]
    public List<string> Errors { get; set; } = new();
}

public sealed class HostUpdates
{
    [JsonPropertyName("pending")]
    public int Pending { get; set; }
    [JsonPropertyName("security")]
    public int Security { get; set; }
    [JsonPropertyName("securityPackages")]
    public List<string> SecurityPackages { get; set; } = new();
    [JsonPropertyName("listsUpdatedAt")]
    public DateTimeOffset? ListsUpdatedAt { get; set; }
    [JsonPropertyName("lastUnattendedRunAt")]
    public DateTimeOffset? LastUnattendedRunAt { get; set; }
}

public sealed class HostHardening
{
    /// <summary>
    /// The nullable profile version and appliedAt time let "no hardening profile known" differ from
    /// version 0 or a default timestamp.
    /// </summary>
    [JsonPropertyName("profileVersion")]
    public int? ProfileVersion { get; set; }
    [JsonPropertyName("appliedAt")]
    public DateTimeOffset? AppliedAt { get; set; }
    [JsonPropertyName("deviations")]
    public List<string> Deviations { get; set; } = new();
}

public sealed class HostLynis
{
    [JsonPropertyName("hardeningIndex")]
    public int? HardeningIndex { get; set; }
    [JsonPropertyName("warnings")]
    public int Warnings { get; set; }
    [JsonPropertyName("suggestions")]
    public int Suggestions { get; set; }
    [JsonPropertyName("ranAt")]
    public DateTimeOffset? RanAt { get; set; }
}

/// <summary>
/// The node's own account of its administrative obligations, one line's worth for the
/// Loom Host surface.
/// </summary>
public sealed class HostMaintenance
{
    /// <summary>
    /// These constants are the values that code here names for State. State is a plain string
    /// rather than an enum, so deserialization accepts any text and nothing limits it to these five
    /// values.
    /// </summary>
    public const string Waiting = "waiting";
    public const string Adopted = "adopted";
    public const string Failed = "failed";
    public const string Idle = "idle";
    public const string Refused = "refused";

    [JsonPropertyName("state")]
    public string State { get; set; } = Idle;
    [JsonPropertyName("keyringSerial")]
    public long KeyringSerial { get; set; }
    [JsonPropertyName("policySerial")]
    public long PolicySerial { get; set; }
    [JsonPropertyName("orders")]
    public List<OrderOutcome> Orders { get; set; } = new();
    /// <summary>
    /// Serials are long and default to 0 when absent from the JSON, so a 0 cannot be told apart
    /// from a missing field.
    /// </summary>
    [JsonPropertyName("adoptedSerial")]
    public long AdoptedSerial { get; set; }
    [JsonPropertyName("adoptedAt")]
    public DateTimeOffset? AdoptedAt { get; set; }
    [JsonPropertyName("message")]
    public string? Message { get; set; }
    [JsonPropertyName("lastUpdatesAt")]
    public DateTimeOffset? LastUpdatesAt { get; set; }
    [JsonPropertyName("lastRebootAt")]
    public DateTimeOffset? LastRebootAt { get; set; }
    [JsonPropertyName("failedSerial")]
    public long FailedSerial { get; set; }
}

/// <summary>One of the host's WelteLio services as the report lists it.</summary>
public class HostService
{
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;
    [JsonPropertyName("module")]
    public string? Module { get; set; }
    [JsonPropertyName("version")]
    public string? Version { get; set; }
    [JsonPropertyName("active")]
    public bool Active { get; set; }
    /// <summary>
    /// Active and Sandboxed are separate flags, so a service can be reported as running without a
    /// sandbox, or as sandboxed but stopped.
    /// </summary>
    [JsonPropertyName("sandboxed")]
    public bool Sandboxed { get; set; }
}
