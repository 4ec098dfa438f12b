using WelteLio.Shared.Models.Sentinel;
using Bellemex.Toolbox;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Settings IdentityService reads once at construction: base Url, X-Api-Token value, timeout
/// seconds (default 30).
/// </summary>
public class IdentityServiceOptions : BellemexOptions<IdentityServiceOptions>
{
    public string? Url { get; set; }
    public string? Token { get; set; }
    public int RequestTimeoutSeconds { get; set; } = 30;
}
