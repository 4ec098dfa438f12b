/*
 * Holds one token's serialized fields and answers permission questions about it. Its permissions
 * come only from its TokenType through a fixed map; Capabilities and Metadata play no part in
 * them. The Can* properties, CanGenerateToken and the HasPermission helpers all test flags in that
 * derived set. IsValid compares the current UTC clock with ExpiresAt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

public class Token
{
    [JsonPropertyName("token")] public string TokenValue { get; set; } = string.Empty;
    [JsonPropertyName("type")] public TokenType Type { get; set; } = TokenType.Access;
    [JsonPropertyName("capabilities")] public List<string> Capabilities { get; set; } = [];
    [JsonPropertyName("issuedAt")] public DateTimeOffset IssuedAt { get; set; } = DateTimeOffset.UtcNow;
    /// <summary>
    /// Defaults to one hour after construction; IssuedAt and ExpiresAt each read the clock
    /// separately.
    /// </summary>
    [JsonPropertyName("expiresAt")] public DateTimeOffset ExpiresAt { get; set; } = DateTimeOffset.UtcNow.AddHours(1);
    [JsonPropertyName("serviceId")] public string? ServiceId { get; set; }
    [JsonPropertyName("host")] public string? Host { get; set; }
    [JsonPropertyName("port")] public int? Port { get; set; }
    [JsonPropertyName("metadata")] public Dictionary<string, string> Metadata { get; set; } = [];

    /// <summary>
    /// Recomputed from Type on every read and not serialized, so changing Type changes permissions
    /// at once.
    /// </summary>
    [JsonIgnore] public Permission Permissions => GetPermissionsForType(Type);
    /// <summary>
    /// Strict comparison: a token whose ExpiresAt equals the current time is already invalid.
    /// </summary>
    [JsonIgnore] public bool IsValid => DateTimeOffset.UtcNow < ExpiresAt;
    
    /// <summary>
    /// Access tokens pass through the type check, because their flag set (RegisterService only)
    /// lacks RequestAccessMcp; among the mapped types, only Mal holds that flag.
    /// </summary>
    [JsonIgnore] public bool CanDoMcpRequests => HasPermission(Permission.RequestAccessMcp) || Type == TokenType.Access;

    [JsonIgnore] public bool CanManageServices => HasPermission(Permission.RegisterService);
    [JsonIgnore] public bool CanRequestAccessTokens => 
        HasPermission(Permission.RequestAccess) || 
        HasPermission(Permission.RequestAccessGeneric) || 
        HasPermission(Permission.RequestAccessMcp) || 
        HasPermission(Permission.RequestAccessMal) || 
        HasPermission(Permission.RequestAccessIdentity);
    /// <summary>
    /// Both flags are required; in the type map only Admin holds both.
    /// </summary>
    [JsonIgnore] public bool CanManageTokens => HasPermission(Permission.CreateToken) && HasPermission(Permission.RevokeToken);
    [JsonIgnore] public bool CanQueryTokens => HasPermission(Permission.CreateToken);
    [JsonIgnore] public bool CanQueryResources => 
        HasPermission(Permission.QueryServices) || 
        HasPermission(Permission.QueryServicesGeneric) || 
        HasPermission(Permission.QueryServicesMcp) || 
        HasPermission(Permission.QueryServicesMal) || 
        HasPermission(Permission.QueryServicesIdentity);
    
    [JsonIgnore] public bool IsAccessToken => Type == TokenType.Access;

    /// <summary>
    /// Example: an MCP token asking for Access has no CreateToken but holds RequestAccessGeneric,
    /// so it returns true; asking for MCP it returns true through the same-type rule; asking for
    /// Mal it returns false.
    /// </summary>
    public bool CanGenerateToken(TokenType targetType)
    {
        if (HasPermission(Permission.CreateToken))
        {
            return true;
        }

        if (targetType == TokenType.Access)
        {
            return HasPermission(Permission.RequestAccess) ||
                   HasPermission(Permission.RequestAccessGeneric) ||
                   HasPermission(Permission.RequestAccessMcp) ||
                   HasPermission(Permission.RequestAccessMal) ||
                   HasPermission(Permission.RequestAccessIdentity);
        }

        // A token may issue only its own type, and only if its type holds RegisterService; User
        // and Admin lack it, so this branch returns false for them.
        return targetType == Type && HasPermission(Permission.RegisterService);
    }

    /// <summary>
    /// Any TokenType value outside the listed members, such as a cast number, maps to None.
    /// </summary>
    private static Permission GetPermissionsForType(TokenType type) => type switch
    {
        TokenType.Generic => Permission.RegisterService,
        TokenType.MCP => 
            Permission.RequestAccessGeneric |
            Permission.QueryServicesGeneric |
            Permission.RegisterService,
        TokenType.Mal => 
            Permission.RequestAccessMcp |
            Permission.QueryServicesMcp |
            Permission.RegisterService,
        TokenType.Memory => 
            Permission.RequestAccessMal |
            Permission.QueryServicesMal |
            Permission.RegisterService,
            TokenType.Identity => 
            Permission.RegisterService,
        TokenType.User => 
            Permission.RequestAccessMal |
            Permission.QueryServicesMcp |
            Permission.QueryServicesMal,
        TokenType.Admin => 
            Permission.CreateToken | 
            Permission.RevokeToken | 
            Permission.RequestAccess |
            Permission.QueryServices,
        TokenType.Access => 
            Permission.RegisterService,
        _ => Permission.None
    };

    /// <summary>
    /// Enum.HasFlag needs every bit of the argument, so a combined value passes only if all its
    /// flags are held; Permission.None has no bits and is always true.
    /// </summary>
    public bool HasPermission(Permission permission) => Permissions.HasFlag(permission);

    /// <summary>
    /// An empty argument list yields true here and false in HasAnyPermission.
    /// </summary>
    public bool HasAllPermissions(params Permission[] permissions) =>
        permissions.All(p => HasPermission(p));

    public bool HasAnyPermission(params Permission[] permissions) =>
        permissions.Any(p => HasPermission(p));
}
