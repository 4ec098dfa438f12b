namespace WelteLio.Shared.Models.Approval;

/// <summary>Per-step progress state on one node.</summary>
public enum PlanStepState
{
    /// <summary>Not yet started.</summary>
    Waiting,

    /// <summary>The step's command is in progress.</summary>
    Running,

    /// <summary>The step completed successfully.</summary>
    Done,

    /// <summary>The step reported failure.</summary>
    Failed,

    /// <summary>The step was skipped.</summary>
    Skipped,

    /// <summary>Approved, and not started yet.</summary>
    Pending
}
