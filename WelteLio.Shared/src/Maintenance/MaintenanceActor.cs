namespace WelteLio.Shared.Maintenance;

/// <summary>
/// Who acted, carried in two request headers so the receiving server can attribute the action.
/// Best-effort: lost in flight, the action still ran.
/// </summary>
public sealed record MaintenanceActor(string UserId, string UserName)
{
    /// <summary>
    /// Header values are percent-encoded by Apply and decoded by Describe, so both sides must use
    /// these names and that encoding.
    /// </summary>
    public const string UserIdHeader = "X-User-Id";
    public const string UserNameHeader = "X-User-Name";

    /// <summary>Set the two headers, replacing any present: a retry restates the identity it carries.</summary>
    public void Apply(System.Net.Http.Headers.HttpRequestHeaders headers)
    {
        // Remove then add means a reused request carries exactly one value per header, not a stale
        // one beside the new.
        headers.Remove(UserIdHeader);
        headers.Remove(UserNameHeader);
        // Escaping keeps names with non-ASCII or separator characters within what a header value
        // can carry.
        headers.TryAddWithoutValidation(UserIdHeader, Uri.EscapeDataString(UserId));
        headers.TryAddWithoutValidation(UserNameHeader, Uri.EscapeDataString(UserName));
    }

    /// <summary>
    /// The identity two headers carry, for the audit trail: the name first, the id with it. Each
    /// is decoded, stripped of control characters and cut to 128 characters; null when neither
    /// holds anything.
    /// </summary>
    public static string? Describe(string? encodedUserId, string? encodedUserName)
    {
        var (id, name) = (Decode(encodedUserId), Decode(encodedUserName));
        // With both present, "name (id)"; with one, that one alone; with neither, null.
        return id is not null && name is not null ? $"{name} ({id})"
            : name ?? id;
    }

    private static string? Decode(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        var decoded = Uri.UnescapeDataString(value.Trim());
        // Control characters go before the cut, so 128 visible characters remain even when the
        // input had control characters mixed in.
        decoded = new string(decoded.Where(c => !char.IsControl(c)).Take(128).ToArray());
        return decoded.Length != 0 ? decoded : null;
    }
}
