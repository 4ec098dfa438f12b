namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Set or unset the Seen flag on messages. For same-folder operations,
/// <see cref="MailIdsRequest.Positions"/> is accepted; for cross-folder operations, use
/// the stable ids returned by search/thread responses.
/// </summary>
public record MailMarkRequest : MailIdsRequest
{
    /// <summary>
    /// Required, so leaving it out can't silently default to false and mark messages unread.
    /// </summary>
    public required bool Read { get; init; }
}
