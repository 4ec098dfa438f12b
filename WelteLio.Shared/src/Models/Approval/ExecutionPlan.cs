using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Approval;

/// <summary>
/// A plan: one goal, an ordinary command sequence, split into one branch of steps per node.
///
/// The admin approves it before anything runs. One approval covers the whole plan, and it
/// expires.
/// </summary>
public sealed class ExecutionPlan
{
    /// <summary>A plan may not grow beyond this many steps.</summary>
    public const int MaxSteps = 200;

    /// <summary>Nodes worked on at once unless the tree says otherwise. 1 means rather slower but predictable.</summary>
    public const int DefaultParallel = 1;

    /// <summary>How long one node (not the whole plan) may run.</summary>
    public const int DefaultMinutesPerNode = 45;

    /// <summary>Hard ceiling on <see cref="MinutesPerNode"/>.</summary>
    public const int MaxMinutesPerNode = 240;

    /// <summary>How long the gate approval that starts the tree lasts. The apply scripts run unattended, so this
    /// covers the whole run rather than a short interactive window.</summary>
    public const int DefaultValidityMinutes = 240;

    /// <summary>Time a plan gives a node to go away and come back after a reboot before it is judged.</summary>
    public const int RebootWaitMinutes = 15;

    /// <summary>Prefix on the automatic report that closes a plan run.</summary>
    public const string ResultMarker = "[Plan run]";

    /// <summary>Total approval-bound steps — the number a person is committing to when they approve.</summary>
    [JsonIgnore]
    public int StepCount => Nodes.Sum(n => n.Steps.Count);

    /// <summary>True when every node runs the same steps. When so, the dashboard may say "approve once for every node" truthfully;
    /// when not, it never may.</summary>
    [JsonIgnore]
    public bool SameStepsOnEveryNode
        => Nodes.Count > 0 && Nodes.All(n => n.Steps.Select(s => s.Command).SequenceEqual(
            Nodes[0].Steps.Select(s => s.Command), System.StringComparer.Ordinal));

    /// <summary>Identifier.</summary>
    public string Id { get; set; } = string.Empty;

    /// <summary>Short human title, shown in the approval card.</summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>Why this is being done. Shown in the approval card.</summary>
    public string Reason { get; set; } = string.Empty;

    /// <summary>How many nodes work at once.</summary>
    public int Parallel { get; set; } = DefaultParallel;

    /// <summary>
    /// How long any single node may run before it is timed out, so a stuck branch cannot
    /// hold the whole run forever.
    /// </summary>
    public int MinutesPerNode { get; set; } = DefaultMinutesPerNode;

    /// <summary>How long this plan stays approved once the admin has approved it.</summary>
    public int ValidityMinutes { get; set; } = DefaultValidityMinutes;

    /// <summary>
    /// What to run, on which node, in order.
    /// </summary>
    public List<PlanNode> Nodes { get; set; } = new();

    /// <summary>
    /// Flat identifier for a step from its indexes — `n<node+1>.s<step+1>`.
    /// </summary>
    public static string StepId(int nodeIndex, int stepIndex) => $"n{nodeIndex + 1}.s{stepIndex + 1}";

    /// <summary>Finds a step by its flat identifier, with the node it lives on.</summary>
    public (PlanNode node, PlanStep step)? Find(string stepId)
    {
        // Step ids are compared ordinally across every node in order, so when two steps share an
        // id the first one found wins.
        foreach (var node in Nodes)
        {
            foreach (var step in node.Steps)
            {
                // The match is exact and case-sensitive; "N1.S1" does not find "n1.s1".
                if (string.Equals(step.Id, stepId, System.StringComparison.Ordinal))
                    return (node, step);
            }
        }

        // Null here means no step in any node carries this id.
        return null;
    }

    /// <summary>Serialises to the JSON form shown in the approval card and stored on the proposal.</summary>
    public string ToJson() => JsonSerializer.Serialize(this, Json);

    /// <summary>Reads a plan back from the JSON form; false when it is not a valid plan.</summary>
    public static bool TryParse(string json, out ExecutionPlan? plan)
    {
        plan = null;
        // Null, empty or whitespace-only input fails before the serializer is called.
        if (string.IsNullOrWhiteSpace(json)) return false;
        try
        {
            var parsed = JsonSerializer.Deserialize<ExecutionPlan>(json, Json);
            // A plan without an id or without any node is refused even when the JSON itself is
            // well formed, so callers never receive an empty tree.
            if (parsed is null || string.IsNullOrEmpty(parsed.Id) || parsed.Nodes.Count == 0) return false;
            plan = parsed;
            return true;
        }
        catch (JsonException)
        {
            // Only JsonException is caught; any other exception thrown while deserialising reaches
            // the caller.
            return false;
        }
    }

    /// <summary>
    /// These options are shared with PlanRunStatus, so changing them changes the stored form of
    /// both types. Web defaults give camelCase names and case-insensitive reading; enums are
    /// written as camelCase strings but integers are still accepted on read, and null properties
    /// are left out of the output.
    /// </summary>
    internal static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, allowIntegerValues: true) },
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
    };
}
