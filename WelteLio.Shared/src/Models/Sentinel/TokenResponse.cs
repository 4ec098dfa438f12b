/*
 * Issued token plus optional service id and callback secret; Token starts as a new instance, not
 * null.
 */
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

public class TokenResponse
{
    [JsonPropertyName("callbackSecret")] public string? CallbackSecret { get; set; }
    [JsonPropertyName("serviceId")] public string? ServiceId { get; set; }
    [JsonPropertyName("token")] public Token Token { get; set; } = new();
}
