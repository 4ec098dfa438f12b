namespace WelteLio.Shared.Models.Identity;

/// <summary>
/// One linked application The caller can see, as returned by
/// <c>GET /api/v1/identity/links</c>.
/// </summary>
/// <remarks>
/// No ID and no credential, by design. The store's identifier is internal and the
/// hole is only ever punched from the server, so the client names an application
/// with <see cref="Name"/> and not with an ID. The host surfaces two of the
/// store's answers here. <see cref="Status"/> is the host's mapping of the store's
/// link status, and it reads the same way the list does: <c>linked</c> means the
/// application works, <c>not_installed</c> and <c>not_linked</c> mean it reported
/// that it is not there, and <c>error</c> means an API call failed, with
/// <see cref="StatusReason"/> carrying the detail. The completeness bit the store
/// also reports is not here: a name that resolved is complete, and one that did
/// not is an <c>error</c> already.
/// </remarks>
public record AppLinkView
{
    /// <summary>The store's stable key for the application, e.g. <c>legion</c>.</summary>
    public required string Name { get; init; }

    /// <summary>The name as an admin typed it in Identity, as opposed to the key.</summary>
    public string? DisplayName { get; init; }

    /// <summary>
    /// What kind of thing it is. <c>database</c>, <c>api_key</c>, <c>service</c>, or
    /// <c>software</c>; the host has no cases of its own, so the store's
    /// vocabulary comes through untouched.
    /// </summary>
    public required string Kind { get; init; }

    /// <summary>
    /// The host's status: <c>linked</c>, <c>not_installed</c>, <c>not_linked</c>,
    /// or <c>error</c> when the store could not be asked.
    /// </summary>
    public required string Status { get; init; }

    /// <summary>When it was linked; absent while the link is not <c>linked</c>.</summary>
    public DateTime? LinkedAt { get; init; }

    /// <summary>The store's own account of a non-<c>linked</c> status.</summary>
    public string? StatusReason { get; init; }

    /// <summary>
    /// Whether the host can fix the link without anyone else: there is a stored
    /// credential for it that renews, so a fresh one can be minted and redeemed.
    /// </summary>
    public bool Renewable { get; init; } = true;

    /// <summary>When the stored credential closes off, if it does. Absent for a credential that does not expire.</summary>
    public DateTime? ExpiresAt { get; init; }

    /// <summary>
    /// Whether the link traces back to a personal access token the admin has
    /// since deleted. A credential the host minted itself is dead already by
    /// design, and needs none of this: it renews, or it does not and the status
    /// says <c>error</c>.
    /// </summary>
    public bool Unverified { get; init; }

    /// <summary>Where the operator goes for a replacement. Set with <see cref="Unverified"/>.</summary>
    public string? PatHelpUrl { get; init; }

    /// <summary>Which access the replacement needs. Set with <see cref="Unverified"/>.</summary>
    public string? PatHint { get; init; }
}

/// <summary>The answer to <c>POST /api/v1/identity/links/{name}/start</c>.</summary>
public record StartLinkResponse
{
    /// <summary>
    /// Where the caller's browser goes to authorize the link.
    /// </summary>
    public required string AuthorizeUrl { get; init; }
}

/// <summary>The body of <c>POST /api/v1/identity/links/{name}/pat</c>.</summary>
public record PatLinkRequest
{
    /// <summary>The personal access token the caller links the application with.</summary>
    public string? Pat { get; init; }
}

/// <summary>The answer to <c>GET /api/v1/navigator/app-credentials/{scheme}</c>.</summary>
///
/// <remarks>
/// The credential itself is the answer: this route returns it for exactly the
/// caller it belongs to, and a republish is the only thing that ever changes
/// the string, so the client caches the response until this changes and asks
/// again then. <c>ExpiresAt</c> is absent for a credential that does not expire.
/// <c>BaseUrl</c> is absent for one that has none.
/// </remarks>
public record AppCredentialResponse
{
    /// <summary>
    /// Required, like Credential and Kind below: the compiler refuses an object initializer that
    /// leaves any of these three out, so a success answer always names its scheme, secret and kind.
    /// </summary>
    public required string Scheme { get; init; }
    /// <summary>
    /// Holds the secret the application accepts. The record's generated ToString prints every
    /// member, this one included, so log the record with care.
    /// </summary>
    public required string Credential { get; init; }
    /// <summary>
    /// A plain string, not an enum, so a kind the client has no case for still arrives and needs a
    /// fallback branch.
    /// </summary>
    public required string Kind { get; init; }
    public DateTime? ExpiresAt { get; init; }
    public string? BaseUrl { get; init; }
}

/// <summary>What <c>GET /api/v1/navigator/app-credentials/{scheme}</c> answers with instead.</summary>
///
/// <remarks>
/// <c>scheme_not_published</c> and <c>not_linked</c> are the two reasons an
/// application runs in its own sign-in and shows no WelteLio branding.
/// Everything else is an operator's to act on.
/// </remarks>
public record AppCredentialError
{
    /// <summary>
    /// Clients branch on this code, not on Message. Any code other than the two sign-in fallbacks
    /// is the operator's to act on, so an unknown one should not quietly fall back to the
    /// application's own sign-in.
    /// </summary>
    public required string Error { get; init; }
    /// <summary>
    /// Optional human-readable detail that may be null. Display code needs a fallback, and no
    /// decision should hinge on its wording.
    /// </summary>
    public string? Message { get; init; }
}
