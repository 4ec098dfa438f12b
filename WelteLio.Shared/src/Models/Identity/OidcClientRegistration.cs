using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Identity;

/// <summary>What a service sends Identity (<c>api/oidc/clients/register</c>) to get its own OIDC client.</summary>
public class OidcClientRegistrationRequest
{
    [JsonPropertyName("serviceId")] public string ServiceId { get; set; } = string.Empty;
    [JsonPropertyName("displayName")] public string? DisplayName { get; set; }
    [JsonPropertyName("redirectUris")] public List<string> RedirectUris { get; set; } = [];
    [JsonPropertyName("postLogoutRedirectUris")] public List<string> PostLogoutRedirectUris { get; set; } = [];
    [JsonPropertyName("scopes")] public List<string> Scopes { get; set; } = [];
}

/// <summary>The OIDC client Identity registered for a service.</summary>
public class OidcClientRegistrationResponse
{
    [JsonPropertyName("clientId")] public string ClientId { get; set; } = string.Empty;
    [JsonPropertyName("clientSecret")] public string? ClientSecret { get; set; }
}
