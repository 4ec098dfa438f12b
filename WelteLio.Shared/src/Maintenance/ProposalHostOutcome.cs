using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>One host's answer to a <see cref="MaintenanceProposal"/>, as pushed by that host.</summary>
public sealed class ProposalHostOutcome
{
    /// <summary>The host's name, as on its dashboard tile.</summary>
    [JsonPropertyName("host")] public string Host { get; set; } = string.Empty;

    /// <summary><c>open</c>, <c>denied</c>, <c>done</c> or <c>failed</c>.</summary>
    [JsonPropertyName("state")] public string State { get; set; } = "open";

    /// <summary>The host's message: the reason it refused, what it did.</summary>
    [JsonPropertyName("message")] public string? Message { get; set; }

    /// <summary>When the state last changed on that host; <c>null</c> while <c>open</c>.</summary>
    [JsonPropertyName("at")] public DateTimeOffset? At { get; set; }
}
