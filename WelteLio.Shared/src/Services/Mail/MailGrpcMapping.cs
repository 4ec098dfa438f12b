/*
 * Converts between the Shared mail models and the gRPC messages in both directions, as extension
 * methods. Each outgoing ToGrpc has a matching ToModel, apart from the error and ID-list mappings,
 * and the two agree through the private helpers at the bottom. A model value sent and read back
 * comes back the same, except that an empty string becomes null and a limit of zero or less
 * becomes null. Request mappings take the user token as a separate argument because the Shared
 * request models have no field for it, and ToModel for a search request drops it.
 */
using System.Globalization;
using WelteLio.Grpc;
using WelteLio.Shared.Models.Mail;

namespace WelteLio.Shared.Services.Mail;

/// <summary>
/// Conversions between the gRPC wire types the mail service speaks and the Shared mail models.
///
/// Proto3 string fields cannot be null, so an absent value travels as an empty string and is read
/// back as null; date/times travel as ISO-8601 text.
/// </summary>
public static class MailGrpcMapping
{
    // -------------------------------------------------------------------------------------------
    // Errors
    // -------------------------------------------------------------------------------------------

    public static GrpcMailError ToGrpc(this MailError error) => new()
    {
        Code = error.Code.ToString(),
        Message = error.Message,
    };

    /// <summary>
    /// Returns null for a missing error and for an instance with neither code nor message. An empty
    /// error message therefore counts as no error, and a MailReply built from it reports Success.
    /// </summary>
    public static MailError? ToError(this GrpcMailError? error)
    {
        // For example, a code of "" with a message of "" gives null. A code of "" with a message
        // of "boom" fails to parse and becomes NotAvailable with "boom".
        if (error is null || (string.IsNullOrEmpty(error.Code) && string.IsNullOrEmpty(error.Message)))
            return null;

        // An unknown code deserialises as the default rather than throwing: a newer mail service
        // may answer with a code this consumer was not built against, and that should read as
        // NotAvailable, not as a crash.
        var code = Enum.TryParse<MailErrorCode>(error.Code, out var parsed) ? parsed : MailErrorCode.NotAvailable;
        // A blank or whitespace-only message is replaced with generic text, so a caller always has
        // something to show next to the code.
        return new MailError
        {
            Code = code,
            Message = string.IsNullOrWhiteSpace(error.Message) ? "The mail operation failed." : error.Message,
        };
    }

    // -------------------------------------------------------------------------------------------
    // Mailboxes and folders
    // -------------------------------------------------------------------------------------------

    public static GrpcMailAccount ToGrpc(this MailAccountInfo a) => new()
    {
        Label = a.Label,
        Name = a.Name ?? string.Empty,
        IsPersonal = a.IsPersonal,
        IsReadOnly = a.IsReadOnly,
        CanRead = a.CanRead,
        CanMove = a.CanMove,
        CanDelete = a.CanDelete,
    };

    /// <summary>
    /// Id and Name are copied without null handling. Generated protobuf string setters reject null,
    /// so both must be set on the model.
    /// </summary>
    public static GrpcMailFolder ToGrpc(this MailFolderInfo f) => new()
    {
        Id = f.Id,
        Name = f.Name,
        Role = f.Role ?? string.Empty,
        Total = f.Total,
        Unread = f.Unread,
        CanMoveInto = f.CanMoveInto,
        CanRemoveFrom = f.CanRemoveFrom,
    };

    // -------------------------------------------------------------------------------------------
    // Messages and summaries
    // -------------------------------------------------------------------------------------------

    public static GrpcMailAddress ToGrpc(this MailAddress a) => new()
    {
        Name = a.Name ?? string.Empty,
        Email = a.Email,
    };

    /// <summary>
    /// A null sender leaves the message field unset, and ToModel reads an unset field back as null.
    /// An absent ReceivedAt goes out as empty text.
    /// </summary>
    public static GrpcMailSummary ToGrpc(this MailSummary m) => new()
    {
        Id = m.Id,
        ThreadId = m.ThreadId ?? string.Empty,
        From = m.From?.ToGrpc(),
        Subject = m.Subject ?? string.Empty,
        ReceivedAt = Iso(m.ReceivedAt),
        Preview = m.Preview ?? string.Empty,
        Unread = m.Unread,
        HasAttachment = m.HasAttachment,
    };

    /// <summary>
    /// The message is sent as its summary plus extra fields, so summary-level data travels once
    /// inside Summary. The repeated fields are filled through their Add method. Body and the To, Cc
    /// and FolderIds collections must therefore be non-null.
    /// </summary>
    public static GrpcMailMessage ToGrpc(this MailMessage m) => new()
    {
        Summary = ((MailSummary)m).ToGrpc(),
        To = { m.To.Select(a => a.ToGrpc()) },
        Cc = { m.Cc.Select(a => a.ToGrpc()) },
        FolderIds = { m.FolderIds },
        Body = m.Body,
        BodyTruncated = m.BodyTruncated,
        Attachments =
        {
            m.Attachments.Select(a => new GrpcMailAttachment
            {
                Name = a.Name ?? string.Empty,
                Type = a.Type ?? string.Empty,
                Size = a.Size,
            }),
        },
    };

    // -------------------------------------------------------------------------------------------
    // Requests
    // -------------------------------------------------------------------------------------------

    public static GrpcMailSearchRequest ToGrpc(this MailSearchRequest r, string userToken) => new()
    {
        UserToken = userToken,
        Account = r.Account ?? string.Empty,
        Folder = r.Folder ?? string.Empty,
        From = r.From ?? string.Empty,
        To = r.To ?? string.Empty,
        Subject = r.Subject ?? string.Empty,
        Text = r.Text ?? string.Empty,
        After = Iso(r.After),
        Before = Iso(r.Before),
        UnreadOnly = r.UnreadOnly,
        Limit = r.Limit ?? 0,
        Cursor = r.Cursor ?? string.Empty,
        NotFrom = r.NotFrom ?? string.Empty,
        NotSubject = r.NotSubject ?? string.Empty,
        NotText = r.NotText ?? string.Empty,
        IncludeJunk = r.IncludeJunk,
        Scope = r.Scope ?? string.Empty,
    };

    /// <summary>
    /// A null Positions list is sent as empty, while Ids is copied as given and must be non-null.
    /// </summary>
    public static GrpcMailIdsRequest ToGrpc(this MailIdsRequest r, string userToken) => new()
    {
        UserToken = userToken,
        Account = r.Account ?? string.Empty,
        Ids = { r.Ids },
        Positions = { r.Positions ?? [] },
        Scope = r.Scope ?? string.Empty,
    };

    // -------------------------------------------------------------------------------------------
    // Responses
    // -------------------------------------------------------------------------------------------

    public static GrpcMailChangeResponse ToGrpc(this MailChangeResult r) => new()
    {
        Changed = r.Changed,
        NotChanged = { r.NotChanged.Select(n => new GrpcMailNotChanged { Id = n.Id, Reason = n.Reason }) },
        Folder = r.Folder ?? string.Empty,
    };

    // -------------------------------------------------------------------------------------------
    // From-gRPC
    // -------------------------------------------------------------------------------------------

    public static MailAccountInfo ToModel(this GrpcMailAccount a) => new()
    {
        Label = a.Label,
        Name = NullIfEmpty(a.Name),
        IsPersonal = a.IsPersonal,
        IsReadOnly = a.IsReadOnly,
        CanRead = a.CanRead,
        CanMove = a.CanMove,
        CanDelete = a.CanDelete,
    };

    /// <summary>
    /// This reverses the folder mapping above. An empty Role reads back as null, but an empty Id or
    /// Name stays an empty string.
    /// </summary>
    public static MailFolderInfo ToModel(this GrpcMailFolder f) => new()
    {
        Id = f.Id,
        Name = f.Name,
        Role = NullIfEmpty(f.Role),
        Total = f.Total,
        Unread = f.Unread,
        CanMoveInto = f.CanMoveInto,
        CanRemoveFrom = f.CanRemoveFrom,
    };

    /// <summary>
    /// An empty display name becomes null, while Email is kept even when it is empty.
    /// </summary>
    public static MailAddress ToModel(this GrpcMailAddress a) =>
        new(NullIfEmpty(a.Name), a.Email);

    /// <summary>
    /// The sender check covers an unset From message field, which the generated code exposes as
    /// null.
    /// </summary>
    public static MailSummary ToModel(this GrpcMailSummary m) => new()
    {
        Id = m.Id,
        ThreadId = NullIfEmpty(m.ThreadId),
        From = m.From is null ? null : m.From.ToModel(),
        Subject = NullIfEmpty(m.Subject),
        ReceivedAt = ParseIso(m.ReceivedAt),
        Preview = NullIfEmpty(m.Preview),
        Unread = m.Unread,
        HasAttachment = m.HasAttachment,
    };

    public static MailMessage ToModel(this GrpcMailMessage m)
    {
        // A reply without a summary maps as a default one. That gives an empty Id, null text
        // fields, false flags and a null ReceivedAt, rather than throwing.
        var summary = (m.Summary ?? new GrpcMailSummary()).ToModel();
        // The summary fields are copied one by one into the flat model, and every collection is
        // copied into a new list.
        return new MailMessage
        {
            Id = summary.Id,
            ThreadId = summary.ThreadId,
            From = summary.From,
            Subject = summary.Subject,
            ReceivedAt = summary.ReceivedAt,
            Preview = summary.Preview,
            Unread = summary.Unread,
            HasAttachment = summary.HasAttachment,
            To = [.. m.To.Select(a => a.ToModel())],
            Cc = [.. m.Cc.Select(a => a.ToModel())],
            FolderIds = [.. m.FolderIds],
            Body = m.Body,
            BodyTruncated = m.BodyTruncated,
            Attachments = [.. m.Attachments.Select(a => new MailAttachmentInfo(NullIfEmpty(a.Name), NullIfEmpty(a.Type), a.Size))],
        };
    }

    /// <summary>
    /// A Limit of zero or less becomes null, which matches ToGrpc sending 0 for "no limit". After
    /// and Before that cannot be parsed read as absent rather than failing the request.
    /// </summary>
    public static MailSearchRequest ToModel(this GrpcMailSearchRequest r) => new()
    {
        Account = NullIfEmpty(r.Account),
        Folder = NullIfEmpty(r.Folder),
        From = NullIfEmpty(r.From),
        To = NullIfEmpty(r.To),
        Subject = NullIfEmpty(r.Subject),
        Text = NullIfEmpty(r.Text),
        After = ParseIso(r.After),
        Before = ParseIso(r.Before),
        UnreadOnly = r.UnreadOnly,
        Limit = r.Limit > 0 ? r.Limit : null,
        Cursor = NullIfEmpty(r.Cursor),
        NotFrom = NullIfEmpty(r.NotFrom),
        NotSubject = NullIfEmpty(r.NotSubject),
        NotText = NullIfEmpty(r.NotText),
        IncludeJunk = r.IncludeJunk,
        Scope = NullIfEmpty(r.Scope),
    };

    /// <summary>
    /// Each not-changed entry keeps its id and reason as sent. An empty Folder reads as null.
    /// </summary>
    public static MailChangeResult ToModel(this GrpcMailChangeResponse r) => new()
    {
        Changed = r.Changed,
        NotChanged = [.. r.NotChanged.Select(n => new MailNotChanged(n.Id, n.Reason))],
        Folder = NullIfEmpty(r.Folder),
    };

    /// <summary>
    /// Only a null or zero-length string counts as absent. A string of spaces is kept as it is.
    /// </summary>
    private static string? NullIfEmpty(string? value) =>
        string.IsNullOrEmpty(value) ? null : value;

    // Date/times travel as ISO-8601 text. Proto3 string fields cannot distinguish unset from empty,
    // so empty means absent.
    private static string Iso(DateTimeOffset? at) =>
        at?.ToString("O", CultureInfo.InvariantCulture) ?? string.Empty;

    /// <summary>
    /// Blank or unparsable text gives null. AssumeUniversal makes text without an offset read as
    /// UTC rather than local time. Text written by Iso uses the round-trip "O" format, which always
    /// includes the offset, so it parses back to the same instant and offset.
    /// </summary>
    private static DateTimeOffset? ParseIso(string? value) =>
        string.IsNullOrWhiteSpace(value) || !DateTimeOffset.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at)
            ? null
            : at;
}
