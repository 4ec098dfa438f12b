using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>One step <see cref="HostRecommendations"/> proposes for a host: an order or a new policy serial.</summary>
public sealed class HostRecommendation
{
    /// <summary>Rule and host, unless the rule names a finer one.</summary>
    [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
    [JsonPropertyName("host")] public string Host { get; set; } = string.Empty;
    [JsonPropertyName("rule")] public string Rule { get; set; } = string.Empty;
    /// <summary><c>critical</c>, <c>warning</c> or <c>info</c>.</summary>
    [JsonPropertyName("severity")] public string Severity { get; set; } = string.Empty;
    [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;
    [JsonPropertyName("why")] public string Why { get; set; } = string.Empty;
    /// <summary>The order that would carry it out, or null when a policy does.</summary>
    [JsonPropertyName("order")] public ProposedOrder? Order { get; set; }
    /// <summary>The next serial of the policy that would carry it out, or null when an order does.</summary>
    [JsonPropertyName("policy")] public MaintenancePolicy? Policy { get; set; }
}

/// <summary>The action of an order a recommendation proposes.</summary>
public sealed class ProposedOrder
{
    [JsonPropertyName("action")] public string Action { get; set; } = string.Empty;
    [JsonPropertyName("mode")] public string? Mode { get; set; }
    [JsonPropertyName("service")] public string? Service { get; set; }
}
