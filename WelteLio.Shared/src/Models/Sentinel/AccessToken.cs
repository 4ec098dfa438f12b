using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

/// <summary>A token Sentinel issued, with the role <c>&lt;category&gt;:&lt;role&gt;</c> it carries.</summary>
public class AccessToken
{
    /// <summary>The whole token; Sentinel sends it only when it issues one.</summary>
    [JsonPropertyName("token")] public string TokenValue { get; set; } = string.Empty;
    [JsonPropertyName("tokenPreview")] public string? TokenPreview { get; set; }
    [JsonPropertyName("role")] public string Role { get; set; } = string.Empty;
    [JsonPropertyName("serviceName")] public string? ServiceName { get; set; }
    [JsonPropertyName("serviceId")] public string? ServiceId { get; set; }
    [JsonPropertyName("hosts")] public List<string> Hosts { get; set; } = [];
    /// <summary>Those of <see cref="Hosts"/> another live token carries too.</summary>
    [JsonPropertyName("hostsInOtherTokens")] public List<string>? HostsInOtherTokens { get; set; }
    [JsonPropertyName("expiresAt")] public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>The role without its category: <c>admin</c> of <c>user:admin</c>.</summary>
    [JsonIgnore] public string RoleName => Role.Contains(':') ? Role[(Role.IndexOf(':') + 1)..] : Role;
    [JsonIgnore] public bool IsServiceCategory => Role.StartsWith("service:", StringComparison.Ordinal);
    [JsonIgnore] public bool IsValid => DateTimeOffset.UtcNow < ExpiresAt;
}

/// <summary>What <c>POST api/tokens/generate</c> takes.</summary>
public class AccessTokenRequest
{
    [JsonPropertyName("role")] public string Role { get; set; } = string.Empty;
    [JsonPropertyName("expiration")] public TimeSpan? Expiration { get; set; }
    [JsonPropertyName("hosts")] public List<string>? Hosts { get; set; }
    [JsonPropertyName("serviceName")] public string? ServiceName { get; set; }
    [JsonPropertyName("serviceId")] public string? ServiceId { get; set; }
}
