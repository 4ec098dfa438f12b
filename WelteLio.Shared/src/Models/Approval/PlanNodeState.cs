namespace WelteLio.Shared.Models.Approval;

/// <summary>Coarse per-node run state derived from the plan's step positions.</summary>
public enum PlanNodeState
{
    /// <summary>The run has not reached this node's step yet.</summary>
    Waiting,

    /// <summary>The node is mid-step.</summary>
    Running,

    /// <summary>A reboot step is in flight.</summary>
    Rebooting,

    /// <summary>Every step through the last reached is done.</summary>
    Done,

    /// <summary>A step failed on this node.</summary>
    Failed,

    /// <summary>The run was stopped before this node finished.</summary>
    Stopped,

    /// <summary>This node's steps never launched.</summary>
    Skipped,

    /// <summary>Nothing on this node was approved, so it does not run.</summary>
    Blocked
}
