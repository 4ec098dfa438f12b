using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Auditor;

/// <summary>One audit record a service sends to Auditor (<c>POST /api/audit</c>, in batches).</summary>
public class AuditLogEntry
{
    [JsonPropertyName("timestamp")] public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
    [JsonPropertyName("serviceId")] public string ServiceId { get; set; } = string.Empty;
    [JsonPropertyName("source")] public string Source { get; set; } = string.Empty;
    /// <summary>What happened, e.g. a log level or an action name.</summary>
    [JsonPropertyName("actionType")] public string ActionType { get; set; } = string.Empty;
    [JsonPropertyName("category")] public string? Category { get; set; }
    [JsonPropertyName("message")] public string Message { get; set; } = string.Empty;
    [JsonPropertyName("exception")] public string? Exception { get; set; }
}
