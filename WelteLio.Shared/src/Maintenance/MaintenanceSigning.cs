namespace WelteLio.Shared.Maintenance;

/// <summary>
/// The link to signing a proposal's order: the path a signing dashboard serves a draft at, and the
/// address a proposal message carries.
/// </summary>
public static class MaintenanceSigning
{
    /// <summary>The path a signing dashboard serves a draft at.</summary>
    public const string PathPrefix = "/ecosystem/hosts/sign/";

    /// <summary>Whether an id is one a draft can carry: 16 lower-case hex digits.</summary>
    public static bool IsDraftId(string? draftId) =>
        draftId is { Length: 16 } && draftId.All(c => c is (>= '0' and <= '9') or (>= 'a' and <= 'f'));

    /// <summary>The path for a draft, or <c>null</c> when the id isn't one.</summary>
    public static string? PathFor(string? draftId) => IsDraftId(draftId) ? PathPrefix + draftId : null;

    /// <summary>
    /// The address to hand the researcher: the signing dashboard's own address with the sign path
    /// set. <c>null</c> when either piece is missing or the dashboard address doesn't parse - then
    /// the message carries no link.
    /// </summary>
    public static string? LinkFor(string? adminUrl, string? draftId)
    {
        // A malformed id yields no path, so no link is built around it; the dashboard address is
        // not even parsed then.
        if (PathFor(draftId) is not { } path) return null;
        // Only absolute http or https addresses pass; a relative or other-scheme address gives no
        // link rather than a broken one.
        if (!Uri.TryCreate(adminUrl?.Trim(), UriKind.Absolute, out var dashboard)
            || dashboard.Scheme is not ("https" or "http")) return null;
        return dashboard.GetLeftPart(UriPartial.Path).TrimEnd('/') + path;
    }
}
