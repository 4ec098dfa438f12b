using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

/// <summary>A token Sentinel pushes to a registered service (<c>api/sentinel/callback</c>).</summary>
public class TokenCallbackRequest
{
    [JsonPropertyName("serviceId")] public string ServiceId { get; set; } = string.Empty;
    [JsonPropertyName("token")] public Token Token { get; set; } = new();
}
