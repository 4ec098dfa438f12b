namespace WelteLio.Shared.Models.Auditor;

/// <summary>
/// Audit entries waiting to be sent to Auditor, oldest first. A batch leaves the queue only once it
/// was delivered, so a failed send loses nothing; a full queue refuses new entries.
/// </summary>
public class AuditLogQueue
{
    private readonly LinkedList<AuditLogEntry> _entries = new();
    private readonly int _maxSize;

    public AuditLogQueue(int maxSize = 5000) => _maxSize = maxSize;

    public int Count
    {
        get { lock (_entries) return _entries.Count; }
    }

    /// <summary>Adds an entry; throws when the queue is full.</summary>
    public void Enqueue(AuditLogEntry entry)
    {
        lock (_entries)
        {
            if (_entries.Count >= _maxSize)
            {
                throw new InvalidOperationException($"The audit queue is full ({_maxSize} entries)");
            }
            _entries.AddLast(entry);
        }
    }

    /// <summary>The oldest entries, at most <paramref name="max"/>, left in the queue.</summary>
    public IReadOnlyCollection<AuditLogEntry> Peek(int max)
    {
        lock (_entries) return _entries.Take(max).ToList();
    }

    /// <summary>Removes the <paramref name="count"/> oldest entries, once they were delivered.</summary>
    public void Remove(int count)
    {
        lock (_entries)
        {
            for (var i = 0; i < count && _entries.Count > 0; i++)
            {
                _entries.RemoveFirst();
            }
        }
    }
}
