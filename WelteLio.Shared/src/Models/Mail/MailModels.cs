namespace WelteLio.Shared.Models.Mail;

// The mail records the Mail service answers with (Services/Mail/IMailClient).

/// <summary>A mailbox the user may reach, and what they may do in it.</summary>
public record MailAccountInfo
{
    public string Label { get; init; } = string.Empty;
    public string? Name { get; init; }
    public bool IsPersonal { get; init; }
    public bool IsReadOnly { get; init; }
    public bool CanRead { get; init; }
    public bool CanMove { get; init; }
    public bool CanDelete { get; init; }
}

/// <summary>A folder of a mailbox; <see cref="Role"/> names a special one (inbox, junk, trash...).</summary>
public record MailFolderInfo
{
    public string Id { get; init; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string? Role { get; init; }
    public int Total { get; init; }
    public int Unread { get; init; }
    public bool CanMoveInto { get; init; }
    public bool CanRemoveFrom { get; init; }
}

public record MailAddress(string? Name, string Email);

public record MailAttachmentInfo(string? Name, string? Type, long Size);

/// <summary>A message as a list shows it.</summary>
public record MailSummary
{
    public string Id { get; init; } = string.Empty;
    public string? ThreadId { get; init; }
    public MailAddress? From { get; init; }
    public string? Subject { get; init; }
    public DateTime? ReceivedAt { get; init; }
    public string? Preview { get; init; }
    public bool Unread { get; init; }
    public bool HasAttachment { get; init; }
}

/// <summary>A message read in full.</summary>
public record MailMessage : MailSummary
{
    public List<MailAddress> To { get; init; } = [];
    public List<MailAddress> Cc { get; init; } = [];
    public List<string> FolderIds { get; init; } = [];
    public string Body { get; init; } = string.Empty;
    public bool BodyTruncated { get; init; }
    public List<MailAttachmentInfo> Attachments { get; init; } = [];
}

/// <summary>Why a mail call failed, in words the model can act on.</summary>
public record MailError
{
    public MailErrorCode Code { get; init; }
    public string Message { get; init; } = string.Empty;
}

public enum MailErrorCode
{
    /// <summary>The mailbox would not answer; trying again later may work.</summary>
    NotAvailable,

    /// <summary>The mailbox would not take the credential.</summary>
    Unauthorized,

    /// <summary>The account, folder or message does not exist.</summary>
    NotFound
}
