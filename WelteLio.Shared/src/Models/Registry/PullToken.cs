using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Registry;

/// <summary>What <c>POST /api/tokens/pull</c> takes: the customer an install pulls for.</summary>
public class PullTokenRequest
{
    [JsonPropertyName("customer")]
    public string Customer { get; set; } = string.Empty;

    /// <summary>How long the token lives; the Registry's default when null.</summary>
    [JsonPropertyName("expiresInDays")]
    public int? ExpiresInDays { get; set; }
}

/// <summary>The pull token the Registry minted, with the install it names.</summary>
public class PullTokenResponse
{
    [JsonPropertyName("token")]
    public string Token { get; set; } = string.Empty;

    [JsonPropertyName("installId")]
    public string InstallId { get; set; } = string.Empty;

    [JsonPropertyName("expiresAt")]
    public DateTime? ExpiresAt { get; set; }
}
