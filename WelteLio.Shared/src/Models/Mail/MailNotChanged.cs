/*
 * A message a mail change skipped, paired with the reason.
 */
namespace WelteLio.Shared.Models.Mail;

public record MailNotChanged(
    string Id,
    string Reason);
