namespace WelteLio.Shared.Models.Auditor;

/// <summary>An audit record as Auditor stores it: the entry a service sent, with the id it was stored under.</summary>
public class AuditLog : AuditLogEntry
{
    public string Id { get; set; } = string.Empty;
}

/// <summary>Which stored records a query returns: a page of at most <see cref="Limit"/> after <see cref="Cursor"/>.</summary>
public class AuditLogFilter
{
    public string? ServiceId { get; set; }
    public string? ActionType { get; set; }
    public DateTimeOffset? From { get; set; }
    public DateTimeOffset? To { get; set; }
    /// <summary>Where the page starts (<c>AuditCursor.Encode</c> of the last record seen).</summary>
    public string? Cursor { get; set; }
    public int Limit { get; set; } = 100;
}

/// <summary>One page of stored records, and the cursor of the next page (null on the last one).</summary>
public class AuditLogPage
{
    public List<AuditLog> Items { get; set; } = [];
    public string? NextCursor { get; set; }
}

/// <summary>Counts over the stored records.</summary>
public class AuditStatistics
{
    public long TotalCount { get; set; }
    public DateTimeOffset? Oldest { get; set; }
    public DateTimeOffset? Newest { get; set; }
    public Dictionary<string, long> CountByService { get; set; } = [];
}
