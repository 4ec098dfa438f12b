namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// Read parsed headers for one or more messages.
/// </summary>
public record MailHeadersRequest : MailIdsRequest;
