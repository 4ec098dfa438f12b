namespace WelteLio.Shared.Models.Approval;

/// <summary>Lifecycle state of one entry within an API diff (API.md).</summary>
public enum ApiDiffEntryStatus
{
    /// <summary>Staged but not yet confirmed on the remote service.</summary>
    Pending,

    /// <summary>Confirmed applied on the remote service.</summary>
    Applied,

    /// <summary>The service rejected the write; the recorded output explains why.</summary>
    Failed
}
