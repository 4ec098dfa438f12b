namespace WelteLio.Shared.Models.Approval;

/// <summary>HTTP verb of one API-modifying call inside a diff (API.md).</summary>
public enum ApiDiffKind
{
    /// <summary>HTTP POST — additive create by convention.</summary>
    Post,

    /// <summary>HTTP PUT or PATCH.</summary>
    Update,

    /// <summary>HTTP DELETE — the destructive verb.</summary>
    Delete,

    /// <summary>Any other verb.</summary>
    Opaque
}
