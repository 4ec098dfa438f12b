/*
 * Result of a mail change: changed count, target folder, skipped messages with reasons, and an
 * optional remaining count.
 */
namespace WelteLio.Shared.Models.Mail;

using System.Text.Json.Serialization;

public record MailChangeResult
{
    public int Changed { get; init; }
    public string Folder { get; init; } = "";

    /// <summary>
    /// Left out of JSON serialization.
    /// </summary>
    [JsonIgnore]
    public string FolderRole { get; init; } = "";

    public List<MailNotChanged> NotChanged { get; init; } = new();
    public int? RemainingFromLastSearch { get; init; }
}
