namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Filters for searching mailbox headers.
/// </summary>
public record MailSearchRequest
{
    /// <summary>Account name, case-insensitive. Null or empty uses the operator's default account.</summary>
    public string? Account { get; init; }

    /// <summary>Folder name, case-insensitive. Null or empty searches the Inbox only.</summary>
    public string? Folder { get; init; }

    /// <summary>Sender substring match (case-insensitive). Null skips the filter.</summary>
    public string? From { get; init; }

    /// <summary>Recipient substring match. Null skips the filter.</summary>
    public string? To { get; init; }

    /// <summary>Subject substring match. Null skips the filter.</summary>
    public string? Subject { get; init; }

    /// <summary>
    /// Free-text search across message body and subject. Server-side support is not
    /// guaranteed — the operator may treat this as a substring fallback on subject only.
    /// </summary>
    public string? Text { get; init; }

    /// <summary>Received date lower bound. Inclusive. Null skips the filter.</summary>
    public DateTimeOffset? After { get; init; }

    /// <summary>Received date upper bound. Exclusive. Null skips the filter.</summary>
    public DateTimeOffset? Before { get; init; }

    /// <summary>When true, only return messages the operator considers unread.</summary>
    public bool UnreadOnly { get; init; }

    /// <summary>Maximum number of results to return.</summary>
    public int? Limit { get; init; }

    /// <summary>Cursor returned from a previous search. Opaque to the client.</summary>
    public string? Cursor { get; init; }

    /// <summary>Include the Junk/Spam folder in search results. Defaults to false.</summary>
    public bool IncludeJunk { get; init; }

    /// <summary>
    /// Exclusion filters applied client-side after the IMAP search returns.
    /// Use to drop bulk/spam that slipped into INBOX through CC/BCC or listserv
    /// scopes. Case-insensitive substring match.
    /// </summary>
    public string? NotFrom { get; init; }
    /// <summary>
    /// Same client-side, case-insensitive substring exclusion as NotFrom, checked against the
    /// subject. It only drops messages the IMAP search already returned, so it can narrow results
    /// but never widen them.
    /// </summary>
    public string? NotSubject { get; init; }
    /// <summary>
    /// Exclusion counterpart of Text, applied client-side after the IMAP search like NotFrom and
    /// NotSubject. Pair it with Scope to get the bulk-filter floor plus targeted drops.
    /// </summary>
    public string? NotText { get; init; }

    /// <summary>
    /// Inbox-folder preset. "personal" or "all" applies a bulk-filter floor that drops
    /// messages with list-management headers (List-Unsubscribe, List-Id,
    /// Precedence: bulk/list), noreply senders, and any configured ignore:list entries.
    /// Combine with From/NotFrom/Text to narrow more precisely. null, empty, or "raw"
    /// leaves the operator's server side skip-IMAP folders untouched.
    /// </summary>
    public string? Scope { get; init; }
}
