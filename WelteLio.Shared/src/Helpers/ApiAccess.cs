namespace WelteLio.Shared.Helpers;

/// <summary>
/// Canonical term names for agent capability on an external API service (API.md).
/// The credential's own <c>AccessLevel</c> column in <c>Configuration.credentials</c>
/// stores these exact names — changing a value here is a data migration, not a refactor.
/// </summary>
public static class ApiAccess
{
    /// <summary>Agent may call GET (always safe) and POST (deliberate submission for human approval).</summary>
    public const string Read = "read";

    /// <summary>Agent may additionally call PUT/PATCH/DELETE, which always requires human approval when agent-originated.</summary>
    public const string Write = "write";
}
