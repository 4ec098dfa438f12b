namespace WelteLio.Shared.Models.Identity;

using System.Diagnostics.CodeAnalysis;

/// <summary>Admin projection of a platform user.</summary>
public record UserAdminView
{
    /// <summary>Internal platform user id.</summary>
    public required string Id { get; init; }
    /// <summary>
    /// Required: System.Text.Json throws if this or IdentityProviderId is missing.
    /// </summary>
    public required string IdentityProvider { get; init; }
    public required string IdentityProviderId { get; init; }
    public string? DisplayName { get; init; }
    public string? Email { get; init; }

    /// <summary>Upstream groups of the user.</summary>
    public List<string> Groups { get; init; } = new();

    /// <summary>Flat per-user permission overrides.</summary>
    public List<string> Permissions { get; init; } = new();

    /// <summary>Grants from the user's groups.</summary>
    public List<string> GroupPermissions { get; init; } = new();

    /// <summary>
    /// Set on its own; this record does not compute it from either permission list.
    /// </summary>
    public bool IsAdmin { get; init; }
}
