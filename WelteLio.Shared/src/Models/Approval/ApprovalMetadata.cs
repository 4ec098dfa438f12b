namespace WelteLio.Shared.Models.Approval;

/// <summary>
/// Reserved metadata keys on an approval request.
/// </summary>
public static class ApprovalMetadata
{
    /// <summary>Serialized API diff JSON.</summary>
    public const string DiffKey = "approval_diff";

    /// <summary>Optional one-line "why", paired with the diff.</summary>
    public const string ReasonKey = "approval_reason";

    /// <summary>Serialized destructive plan JSON — the committed destructive plan.</summary>
    public const string PlanKey = "approval_plan";

    /// <summary>Serialized plan deviation JSON — a failed step's deviation record.</summary>
    public const string PlanDeviationKey = "approval_plan_deviation";
}
