namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Read one or more messages by Account + id. A single id returns one message;
/// multiple ids return a bulk result.
///
/// Exactly one of Ids or Positions must be non-empty:
/// - Ids: stable internal identifiers returned in search/thread responses. Required for
///   cross-folder operations because positions are folder-scoped.
/// - Positions: ordinal numbers 1..N shown by summarizeMessages (1-indexed across the whole
///   search result, spanning pages). Only valid for same-folder operations — positions
///   refer to the specific folder that was searched. The server resolves positions to ids
///   from its live FolderPosition cache and rejects the call if the folder doesn't match.
/// </summary>
public record MailIdsRequest
{
    public string? Account { get; init; }
    /// <summary>
    /// Defaults to empty rather than null, so the exactly-one-non-empty rule can be checked with
    /// Count alone.
    /// </summary>
    public List<string> Ids { get; init; } = [];
    /// <summary>
    /// Nullable, unlike Ids, so an absent list and an empty one both count as empty. Values are
    /// 1-based across the whole result, so 1 is the first hit of the search, not of the current
    /// page.
    /// </summary>
    public List<int>? Positions { get; init; }

    /// <summary>
    /// Which search roots the Positions resolution consults. Same small set the operator
    /// understands — "personal" (extra-restricted), "normal" (skip-IMAP filter only),
    /// "all" (collection root). Null defaults to the operator's historical "all".
    ///
    /// Attack surface: without this, a Positions call could resolve a restricted-folder
    /// (Recruiting/Receipts/Archive) position and leak its message ids through the
    /// response. The Scope arg lets the caller pin resolution to the same window that
    /// produced the positions — e.g. a personal-interactive session passes "personal" so
    /// its search_email(scope: "personal") follow-ups can't be bypassed by Positions.
    /// </summary>
    public string? Scope { get; init; }
}
