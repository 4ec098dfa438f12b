namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Results from a mailbox search.
/// </summary>
public record MailSearchResponse
{
    /// <summary>
    /// Defaults to an empty list, so callers can iterate it without a null check when nothing
    /// matched.
    /// </summary>
    public List<MailSummary> Items { get; init; } = [];

    /// <summary>
    /// Cursor for the next page. Null when there are no more results.
    /// </summary>
    public string? Next { get; init; }

    /// <summary>Total matched (if the operator knows it). Null when using cursors.</summary>
    public int? Total { get; init; }
}
