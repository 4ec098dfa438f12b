namespace WelteLio.Shared.Hosts.Hardening;

/// <summary>Line severity for the hardening ledger.</summary>
public enum HardeningLog
{
    /// <summary>An informational progress line.</summary>
    Info,

    /// <summary>A successful step; the console ledger renders it with a success marker.</summary>
    Success,

    /// <summary>A non-fatal warning line.</summary>
    Warning
}
