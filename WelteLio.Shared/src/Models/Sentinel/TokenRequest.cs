/*
 * Request body for issuing a token. Type is not nullable, so a body without "type" gets value 0,
 * which is Generic. The other fields are nullable, so an absent field can be told apart from an
 * empty one.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

public class TokenRequest
{
    [JsonPropertyName("type")] public TokenType Type { get; set; }
    [JsonPropertyName("serviceId")] public string? ServiceId { get; set; }
    [JsonPropertyName("host")] public string? Host { get; set; }
    [JsonPropertyName("port")] public int? Port { get; set; }
    [JsonPropertyName("capabilities")] public List<string>? Capabilities { get; set; }
    [JsonPropertyName("expiration")] public TimeSpan? Expiration { get; set; }
    [JsonPropertyName("callbackUrl")] public string? CallbackUrl { get; set; }
    [JsonPropertyName("metadata")] public Dictionary<string, string>? Metadata { get; set; }
}
