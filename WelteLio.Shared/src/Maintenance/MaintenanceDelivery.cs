using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// The maintenance surface as one host reads it: the keyring and policy, then the open orders
/// for her, oldest first.
/// </summary>
public sealed class MaintenanceDelivery
{
    /// <summary>The signed keyring. Absent until a keyring has been imported; the surface is then dormant.</summary>
    [JsonPropertyName("keyring")]
    public SignedDocument? Keyring { get; set; }

    /// <summary>The signed policy. Absent until a policy has been signed and imported.</summary>
    [JsonPropertyName("policy")]
    public SignedDocument? Policy { get; set; }

    /// <summary>The open orders naming the host, oldest first.</summary>
    [JsonPropertyName("orders")]
    public List<SignedDocument> Orders { get; set; } = [];

    /// <summary>Whether the host may act now.</summary>
    [JsonPropertyName("released")]
    public bool Released { get; set; }

    /// <summary>Why not, when <see cref="Released"/> is false.</summary>
    [JsonPropertyName("reason")]
    public string? Reason { get; set; }
}
