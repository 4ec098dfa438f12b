using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Hosts;

/// <summary>
/// /etc/weltelio/hardening.json — the node's own account of what it requires and has
/// changed.
/// </summary>
public sealed class HardeningRecord
{
    /// <summary>
    /// Absolute location on the node; readers and writers of the record should use this constant
    /// rather than repeating the path.
    /// </summary>
    public const string Path = "/etc/weltelio/hardening.json";

    [JsonPropertyName("profileVersion")]
    public int ProfileVersion { get; set; }
    [JsonPropertyName("appliedAt")]
    public DateTimeOffset AppliedAt { get; set; }
    /// <summary>
    /// Defaults to true, so a record whose JSON omits "firewall" deserializes with the firewall
    /// required, not disabled.
    /// </summary>
    [JsonPropertyName("firewall")]
    public bool Firewall { get; set; } = true;
    [JsonPropertyName("sshUsers")]
    public List<string> SshUsers { get; set; } = new();
    [JsonPropertyName("allowPorts")]
    public List<int> AllowPorts { get; set; } = new();
    [JsonPropertyName("sshguardAllow")]
    public List<string> SshguardAllow { get; set; } = new();
    [JsonPropertyName("files")]
    public List<HardeningRecordFile> Files { get; set; } = new();
}

/// <summary>A file the hardening wrote, with the SHA-256 of what it wrote, to tell a later change.</summary>
public class HardeningRecordFile
{
    [JsonPropertyName("path")]
    public string Path { get; set; } = string.Empty;
    [JsonPropertyName("sha256")]
    public string Sha256 { get; set; } = string.Empty;
}
