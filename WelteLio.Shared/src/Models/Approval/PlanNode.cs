namespace WelteLio.Shared.Models.Approval;

/// <summary>One node's branch of an <see cref="ExecutionPlan"/>: the steps it runs, in order.</summary>
public sealed class PlanNode
{
    /// <summary>The node the steps run on.</summary>
    public string NodeId { get; set; } = string.Empty;

    public List<PlanStep> Steps { get; set; } = new();
}

/// <summary>One step of a node's branch: a command, or a reboot.</summary>
public sealed class PlanStep
{
    /// <summary>Flat identifier, <see cref="ExecutionPlan.StepId"/>.</summary>
    public string Id { get; set; } = string.Empty;

    public PlanStepKind Kind { get; set; } = PlanStepKind.Normal;

    /// <summary>The command line run on the node.</summary>
    public string Command { get; set; } = string.Empty;
}

/// <summary>Something a node did that its approval did not cover, as recorded during a run.</summary>
public sealed class PlanDeviation
{
    public string NodeId { get; set; } = string.Empty;

    /// <summary>The command that ran without being approved.</summary>
    public string Command { get; set; } = string.Empty;

    public DateTimeOffset At { get; set; }
}
