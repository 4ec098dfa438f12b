using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

/// <summary>What a service sends to <c>api/services/register</c>.</summary>
public class ServiceRegistrationRequest
{
    [JsonPropertyName("name")] public string Name { get; set; } = string.Empty;
    [JsonPropertyName("type")] public string Type { get; set; } = string.Empty;
    [JsonPropertyName("host")] public string? Host { get; set; }
    [JsonPropertyName("endpoints")] public List<ServiceEndpoint> Endpoints { get; set; } = [];
}

/// <summary>A service's certificate signing request, PEM-encoded.</summary>
public class CertificateIssueRequest
{
    [JsonPropertyName("csrPem")] public string CsrPem { get; set; } = string.Empty;
}

/// <summary>The certificate Sentinel issued for a service's request.</summary>
public class CertificateIssueResponse
{
    [JsonPropertyName("certificatePem")] public string CertificatePem { get; set; } = string.Empty;
    [JsonPropertyName("expiresAt")] public DateTimeOffset ExpiresAt { get; set; }
}

/// <summary>The public keys Sentinel signs service tokens with.</summary>
public class SentinelSigningKeys
{
    [JsonPropertyName("currentKeyId")] public string? CurrentKeyId { get; set; }
    [JsonPropertyName("nextKeyId")] public string? NextKeyId { get; set; }
    [JsonPropertyName("previousKeyId")] public string? PreviousKeyId { get; set; }
    [JsonPropertyName("keyPem")] public string? KeyPem { get; set; }
    [JsonPropertyName("currentKeyPem")] public string? CurrentKeyPem { get; set; }
    [JsonPropertyName("nextKeyPem")] public string? NextKeyPem { get; set; }
    [JsonPropertyName("previousKeyPem")] public string? PreviousKeyPem { get; set; }
    /// <summary>Until when tokens signed with the previous key are still accepted.</summary>
    [JsonPropertyName("previousKeyValidUntil")] public DateTimeOffset? PreviousKeyValidUntil { get; set; }
}

/// <summary>What a service asks <c>api/tokens/service-token</c> for.</summary>
public class ServiceTokenRequest
{
    [JsonPropertyName("serviceId")] public string ServiceId { get; set; } = string.Empty;
    [JsonPropertyName("requiredCapabilities")] public List<string>? RequiredCapabilities { get; set; }
    [JsonPropertyName("expiration")] public TimeSpan? Expiration { get; set; }
}

/// <summary>A short-lived token one service calls another with.</summary>
public class ServiceToken
{
    [JsonPropertyName("token")] public string TokenValue { get; set; } = string.Empty;
    [JsonPropertyName("expiresAt")] public DateTimeOffset ExpiresAt { get; set; }
    [JsonIgnore] public bool IsValid => DateTimeOffset.UtcNow < ExpiresAt;
}
