namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Read one or more messages by account + ids or positions. Returns full bodies
/// (subject to the operator's high-water mark).
/// </summary>
public record MailReadRequest : MailIdsRequest;
