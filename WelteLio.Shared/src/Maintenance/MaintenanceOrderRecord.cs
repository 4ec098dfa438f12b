using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// One imported order as the panel stores it: the signed document, its hash, who imported it, and
/// what each named host reported about acting on it.
/// </summary>
public sealed class MaintenanceOrderRecord
{
    /// <summary>
    /// Id, Document, Hash, PublishedAt, PublishedBy and SignedBy are set on import; Hash is kept
    /// beside the document as stored.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    [JsonPropertyName("document")]
    public SignedDocument Document { get; set; } = new();

    [JsonPropertyName("hash")]
    public string Hash { get; set; } = string.Empty;

    [JsonPropertyName("publishedAt")]
    public DateTimeOffset PublishedAt { get; set; } = DateTimeOffset.UtcNow;

    [JsonPropertyName("publishedBy")]
    public string PublishedBy { get; set; } = string.Empty;

    [JsonPropertyName("signedBy")]
    public List<string> SignedBy { get; set; } = [];

    /// <summary>The hosts' reports, keyed by host in lowercase.</summary>
    [JsonPropertyName("outcomes")]
    public Dictionary<string, OrderOutcome> Outcomes { get; set; } = new();

    /// <summary>
    /// Open and Expired are the states StateOn derives from the clock; a host's own outcome state
    /// takes precedence over both.
    /// </summary>
    public const string Open = "open";
    public const string Expired = "expired";

    /// <summary>The order as data.</summary>
    public MaintenanceOrder Order() => Document.Read<MaintenanceOrder>();

    /// <summary>The order's state on one host: the host's own report, else the clock's verdict.</summary>
    public string StateOn(string host, DateTimeOffset now)
        => (Outcomes.GetValueOrDefault(host.ToLowerInvariant())?.State) ?? (now >= Order().ExpiresAt ? Expired : Open);

    /// <summary>The state and outcome on each host the order names.</summary>
    public IEnumerable<(string Host, string State, OrderOutcome? Outcome)> OnHosts(DateTimeOffset now)
        => Order().Hosts.Select(h => (h, StateOn(h, now), Outcomes.GetValueOrDefault(h.ToLowerInvariant())));
}
