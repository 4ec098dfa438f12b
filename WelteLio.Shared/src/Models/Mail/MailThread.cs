namespace WelteLio.Shared.Models.Mail;

/// <summary>
/// All messages in a single mail thread, typically ordered oldest first.
/// </summary>
public record MailThread
{
    public string Id { get; init; } = string.Empty;
    /// <summary>
    /// Order is typically oldest first but not guaranteed; sort if it matters.
    /// </summary>
    public List<MailMessage> Messages { get; init; } = [];
}
