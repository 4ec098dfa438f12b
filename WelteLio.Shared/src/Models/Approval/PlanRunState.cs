namespace WelteLio.Shared.Models.Approval;

/// <summary>
/// Whole-run lifecycle of a committed destructive plan.
/// </summary>
public enum PlanRunState
{
    /// <summary>Committed and executing.</summary>
    Running,

    /// <summary>Every step of every node is done — terminal.</summary>
    Completed,

    /// <summary>A step failed and the run halted — terminal.</summary>
    Failed,

    /// <summary>Explicitly stopped by the operator — terminal.</summary>
    Stopped,

    /// <summary>Superseded by a new commit, or withdrawn before completion — terminal.</summary>
    Withdrawn,

    /// <summary>The plan's lifetime lapsed — terminal.</summary>
    Expired
}
