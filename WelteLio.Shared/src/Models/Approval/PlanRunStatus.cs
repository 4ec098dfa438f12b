using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace WelteLio.Shared.Models.Approval;

/// <summary>
/// Progress of one approved plan run: the run as a whole, each node and each step.
/// </summary>
public sealed class PlanRunStatus
{
    /// <summary>Id of the plan this records.</summary>
    public string PlanId { get; set; } = string.Empty;

    /// <summary>Current state of the whole run, as distinct from each node's own state.</summary>
    public PlanRunState State { get; set; } = PlanRunState.Running;

    /// <summary>True once the plan has been withdrawn. Independent of <see cref="State"/> because a withdrawal can arrive while nodes are still in flight.</summary>
    public bool Withdrawn { get; set; }

    /// <summary>Steps the admin approved in the gate. Distinct from every step the tree contains — those not named here are skipped, not run.</summary>
    public List<string> ApprovedStepIds { get; set; } = new();

    /// <summary>
    /// One entry per plan node, in plan order, seeded by Start. A node is Waiting when at least one
    /// of its steps is approved and Blocked with a note when none is.
    /// </summary>
    public List<PlanNodeStatus> Nodes { get; set; } = new();

    /// <summary>
    /// One entry per step across all nodes, flattened in plan order. Approved steps start Pending
    /// and all others start Skipped, so there is an entry for every step in the tree.
    /// </summary>
    public List<PlanStepStatus> Steps { get; set; } = new();

    /// <summary>
    /// Nodes that did something their approval did not cover, recorded rather than enforced.
    /// </summary>
    public List<PlanDeviation> Deviations { get; set; } = new();

    /// <summary>When the run was started.</summary>
    public DateTimeOffset StartedAt { get; set; }

    /// <summary>When the grant stops being usable.</summary>
    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>When <see cref="State"/> stopped being <see cref="PlanRunState.Running"/>. Null while the run is still working.</summary>
    public DateTimeOffset? FinishedAt { get; set; }

    /// <summary>The one-line outcome a person sees on this card.</summary>
    public string? Summary { get; set; }

    /// <summary>True once the outcome has been reported.</summary>
    public bool Reported { get; set; }

    /// <summary>True once the run has stopped, whether it succeeded, failed or was withdrawn.</summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public bool IsFinished => State != PlanRunState.Running;

    /// <summary>Status of the step with the given id, or null when that step is not in the tree.</summary>
    public PlanStepStatus? Step(string stepId)
        => Steps.FirstOrDefault(s => s.StepId == stepId);

    /// <summary>Status of the node with the given name, or null when the tree does not name it.</summary>
    public PlanNodeStatus? Node(string nodeId)
        => Nodes.FirstOrDefault(n => n.NodeId == nodeId);

    /// <summary>
    /// Uses the plan's serializer options, so enum and null handling match the plan JSON.
    /// </summary>
    public string ToJson() => JsonSerializer.Serialize(this, ExecutionPlan.Json);

    /// <summary>
    /// Returns null rather than throwing for null, blank or malformed JSON, so callers must treat
    /// null as "no status" rather than an error.
    /// </summary>
    public static PlanRunStatus? FromJson(string? json)
    {
        if (string.IsNullOrWhiteSpace(json)) return null;
        // Exceptions other than JsonException are not caught here.
        try { return JsonSerializer.Deserialize<PlanRunStatus>(json, ExecutionPlan.Json); }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// Seeds every node and every step from the tree. Only what the approval names is allowed to run —
    /// the rest is skipped.
    /// </summary>
    public static PlanRunStatus Start(
        ExecutionPlan plan,
        IEnumerable<string> approvedStepIds,
        DateTimeOffset now)
    {
        // Ordinal comparison, so approved ids must match step ids exactly, including case.
        // Duplicate ids in the input collapse into one entry.
        var approved = new HashSet<string>(approvedStepIds, System.StringComparer.Ordinal);
        // Approved ids that name no step in the plan are dropped, and the rest follow the plan's
        // own node and step order rather than the order they were given in.
        return new PlanRunStatus
        {
            PlanId = plan.Id,
            State = PlanRunState.Running,
            ApprovedStepIds = plan.Nodes.SelectMany(n => n.Steps).Where(s => approved.Contains(s.Id))
                .Select(s => s.Id).ToList(),
            Nodes = plan.Nodes.Select(n => new PlanNodeStatus
            {
                NodeId = n.NodeId,
                State = n.Steps.Any(s => approved.Contains(s.Id))
                    ? PlanNodeState.Waiting
                    : PlanNodeState.Blocked,
                Note = n.Steps.Any(s => approved.Contains(s.Id)) ? null : "nothing approved on this node",
            }).ToList(),
            Steps = plan.Nodes.SelectMany(n => n.Steps).Select(s => new PlanStepStatus
            {
                StepId = s.Id,
                State = approved.Contains(s.Id) ? PlanStepState.Pending : PlanStepState.Skipped,
            }).ToList(),
            StartedAt = now,
            ExpiresAt = now.AddMinutes(System.Math.Max(1, plan.ValidityMinutes)),
        };
    }
}

/// <summary>Progress of one step in a plan run.</summary>
public sealed class PlanStepStatus
{
    /// <summary>The step's flat id within the tree. Shared with <see cref="PlanRunStatus.ApprovedStepIds"/>.</summary>
    public string StepId { get; set; } = string.Empty;

    /// <summary>Where this step stands. Starts <see cref="PlanStepState.Pending"/> when approved and <see cref="PlanStepState.Skipped"/> when the grant does not name it.</summary>
    public PlanStepState State { get; set; }

    /// <summary>What the node reported back.</summary>
    public string? Output { get; set; }

    /// <summary>When this step was launched.</summary>
    public DateTimeOffset? StartedAt { get; set; }

    /// <summary>When the step reached a terminal state. Null while it is still in flight.</summary>
    public DateTimeOffset? FinishedAt { get; set; }
}

/// <summary>One node's progress through the run.</summary>
public sealed class PlanNodeStatus
{
    /// <summary>Which node this tracks, by its id.</summary>
    public string NodeId { get; set; } = string.Empty;

    /// <summary>Where this node stands. Starts <see cref="PlanNodeState.Waiting"/> when it has work the approval covers and <see cref="PlanNodeState.Blocked"/> when the grant names none of its steps.</summary>
    public PlanNodeState State { get; set; }

    /// <summary>Why the node is in its current state, when the state alone does not say.</summary>
    public string? Note { get; set; }
}
