using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>A proposal as a host keeps it in its hosts status.</summary>
public sealed class ProposalSummary
{
    /// <summary>The proposal's id: matches a reply to the proposal it answers (see <see cref="MaintenanceProposal.Id"/>).</summary>
    [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;

    /// <summary>The proposal's message, as said.</summary>
    [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;

    /// <summary>The host (<see cref="Models.Hosts.HostReport.Host"/>) the message was addressed to; <c>null</c> addressed every host.</summary>
    [JsonPropertyName("proposedFor")] public string? ProposedFor { get; set; }

    /// <summary>When the host received the proposal.</summary>
    [JsonPropertyName("createdAt")] public DateTimeOffset CreatedAt { get; set; }
}
