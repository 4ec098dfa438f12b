using System.Text.Json.Serialization;
using WelteLio.Shared.Hosts.Maintenance;
using WelteLio.Shared.Models.Hosts;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// The maintenance state an admin endpoint keeps for the dashboard's "Hosts" tile: each host's last
/// report, the standing policy and the last maintenance orders.
/// </summary>
public sealed class HostsStatus
{
    /// <summary>When this was built.</summary>
    [JsonPropertyName("at")]
    public DateTimeOffset At { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>The owner's eye on the hosts (owner ecosystem only: an operator host keeps no record).</summary>
    [JsonPropertyName("policy")]
    public MaintenancePolicy? Policy { get; set; }

    /// <summary>Each host's last report, by name.</summary>
    [JsonPropertyName("reports")]
    public List<HostReport> Reports { get; set; } = [];

    /// <summary>The next maintenance-order serial (owner ecosystem only).</summary>
    [JsonPropertyName("nextSerial")]
    public long NextSerial { get; set; } = 1;

    /// <summary>The last maintenance orders the endpoint recorded, newest first (owner ecosystem only).</summary>
    [JsonPropertyName("orders")]
    public List<MaintenanceOrderRecord> Orders { get; set; } = [];

    /// <summary>The recent maintenance proposals (a host partition's record), newest first.</summary>
    [JsonPropertyName("proposals")]
    public List<ProposalSummary> Proposals { get; set; } = [];

    /// <summary>The recommendations the hosts have raised (a host partition's record), newest first.</summary>
    [JsonPropertyName("recommendations")]
    public List<HostRecommendation> Recommendations { get; set; } = [];
}
