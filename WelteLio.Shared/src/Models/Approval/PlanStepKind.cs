namespace WelteLio.Shared.Models.Approval;

/// <summary>What a plan step delegates.</summary>
public enum PlanStepKind
{
    /// <summary>An ordinary step.</summary>
    Normal,

    /// <summary>A reboot step — the node's agent carries out the restart.</summary>
    Reboot
}
