namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Move one or more messages to a destination folder. For same-folder operations,
/// <see cref="MailIdsRequest.Positions"/> is accepted; for cross-folder operations, use
/// the stable ids returned by search/thread responses.
/// </summary>
public record MailMoveRequest : MailIdsRequest
{
    /// <summary>
    /// Destination folder. Positions still resolve against the searched folder, not this one.
    /// </summary>
    public string? Folder { get; init; }
}
