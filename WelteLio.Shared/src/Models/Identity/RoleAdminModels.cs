namespace WelteLio.Shared.Models.Identity;

using System.Diagnostics.CodeAnalysis;

/// <summary>Role catalogue entry with its full permission grant.</summary>
public record RoleAdminView
{
    public required string Id { get; init; }
    /// <summary>
    /// Required here but nullable in RoleAdminRequest.
    /// </summary>
    public required string UpstreamGroup { get; init; }
    public List<string> Permissions { get; init; } = new();
}

/// <summary>Create-or-update-a-role body.</summary>
public record RoleAdminRequest
{
    public string? UpstreamGroup { get; init; }
    /// <summary>
    /// An omitted JSON property leaves this empty list rather than null.
    /// </summary>
    public List<string> Permissions { get; init; } = new();
}

/// <summary>The flat per-user permission-override set.</summary>
public record UserPermissionsRequest
{
    public List<string> Permissions { get; init; } = new();
}
