namespace WelteLio.Shared.Helpers;

/// <summary>
/// REST metadata keys stamped beneath a registered credential's request-metadata map — the contract
/// between the code that writes these at registration and the <c>api.call</c> executor, which reads them
/// to enforce the agent's access level and the method/prefix fences (API.md). Names only; there is no behaviour here.
/// </summary>
public static class ApiAccessMetadata
{
    /// <summary>Bool: whether POST is permitted when delivered by the agent identity. Absence is read as false.</summary>
    public const string GetAllowPostKey = "api.get-allow-post";

    /// <summary>Optional CSV path-prefix denylist — applies to every method.</summary>
    public const string GetDenyKey = "api.get-deny";

    /// <summary>Optional CSV path-prefix allowlist — when present, only these prefixes are reachable.</summary>
    public const string GetAllowKey = "api.get-allow";

    /// <summary>Optional CSV path-prefix list identifying reads that must be submitted as RPC-style calls.</summary>
    public const string RpcPrefixesKey = "api.rpc-prefixes";

    /// <summary>The delegation mode recorded for the credential.</summary>
    public const string DelegationModeKey = "delegation.mode";
}
