using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// A maintenance document Sentinel keeps while administrators sign it, started in the admin UI or
/// pushed from the CLI.
/// </summary>
public sealed class MaintenanceDraft
{
    [JsonPropertyName("id")] public string Id { get; set; } = string.Empty;
    [JsonPropertyName("title")] public string Title { get; set; } = string.Empty;
    [JsonPropertyName("createdAt")] public DateTimeOffset CreatedAt { get; set; }
    [JsonPropertyName("createdBy")] public string CreatedBy { get; set; } = string.Empty;
    /// <summary>Proposed by the assistant rather than by a person.</summary>
    [JsonPropertyName("isProposal")] public bool IsProposal { get; set; }
    /// <summary>The user the assistant proposed it for.</summary>
    [JsonPropertyName("proposedFor")] public string? ProposedFor { get; set; }
    [JsonPropertyName("reason")] public string? Reason { get; set; }
    [JsonPropertyName("signatures")] public List<DraftSignature> Signatures { get; set; } = [];
    /// <summary>The persons whose signatures count toward the quorum.</summary>
    [JsonPropertyName("signedBy")] public List<string> SignedBy { get; set; } = [];
    /// <summary>How many persons the keyring's quorum needs.</summary>
    [JsonPropertyName("needed")] public int Needed { get; set; }
    [JsonPropertyName("complete")] public bool Complete { get; set; }
    [JsonPropertyName("document")] public SignedDocument Document { get; set; } = new();
    /// <summary>The document's hash as Sentinel computed it (<see cref="SignedDocument.Hash"/>).</summary>
    [JsonPropertyName("hash")] public string Hash { get; set; } = string.Empty;

    [JsonIgnore] public bool IsOrder => Document.Kind == SignedDocument.OrderKind;
}

/// <summary>Who added one signature to a draft, and with which key.</summary>
public sealed class DraftSignature
{
    [JsonPropertyName("keyName")] public string KeyName { get; set; } = string.Empty;
    /// <summary>The key's kind: a PEM key or a passkey.</summary>
    [JsonPropertyName("kind")] public string Kind { get; set; } = string.Empty;
    [JsonPropertyName("person")] public string Person { get; set; } = string.Empty;
    [JsonPropertyName("addedAt")] public DateTimeOffset AddedAt { get; set; }
    [JsonPropertyName("addedBy")] public string AddedBy { get; set; } = string.Empty;
}
