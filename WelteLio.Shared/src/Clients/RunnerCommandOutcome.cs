namespace WelteLio.Shared.Clients;

/// <summary>
/// Outcome taxonomy for a command that ran to a definitive end on the node — one the operator may
/// retry or report. The stable, platform-agnostic word lives on the protocol
/// (<c>CommandResult.Outcome</c>) and in the audit record (<c>CommandOutcome</c> detail);
/// <c>WelteLio.Cli</c>'s <c>Rendering.RunnerCommandOutcome</c> maps each to the operator's
/// vocabulary — the Windows-Terminal glyphs and their VT100/plain-ASCII degradation (CONVENTIONS.md).
/// Stateful transport faults (ack timeout, dropped link, node still working) stay on
/// <c>RunnerResultReceipt</c>/<c>CommandOutcomePoller.ErrorKind</c>; they have no entry here.
/// </summary>
public static class RunnerCommandOutcome
{
    /// <summary>Completed.</summary>
    public const string Ok = "ok";

    /// <summary>Ran but did not succeed.</summary>
    public const string Failed = "failed";

    /// <summary>Prevented by policy or safety — would not run / cancelled on its path / inapplicable.</summary>
    public const string Blocked = "blocked";

    /// <summary>stdout was cut off but the program ended — the downloaded log holds the rest.</summary>
    public const string Incomplete = "incomplete";

    /// <summary>The command's own cancel_token — set, accepted, or still in flight when the result landed.</summary>
    public const string Cancelled = "cancelled";

    /// <summary>Never ran because the node could not do its job (launch failure).</summary>
    public const string Error = "error";
}
