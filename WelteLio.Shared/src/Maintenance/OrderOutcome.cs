using System.Linq;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// What one maintenance order came to on this host: the answer an operator
/// (human or agent) gets back instead of guessing what a delivered, read and
/// answered order meant. Reported beside the state, keyed by the order's
/// own id, kept on the host a while: the last fifty orders, an answered one
/// replaced by a later answer to the same order.
/// </summary>
public sealed class OrderOutcome
{
    /// <summary>The order ran: <see cref="Message"/> says what it found.</summary>
    public const string Done = "done";

    /// <summary>It ran and failed: <see cref="Message"/> tells why.</summary>
    public const string Failed = "failed";

    /// <summary>Not run, and the <see cref="Message"/> is why.</summary>
    public const string Refused = "refused";

    /// <summary>How many distinct orders are remembered.</summary>
    public const int Kept = 50;

    /// <summary>
    /// The order's own id as it came; two answers count as the same order only when these strings
    /// are equal.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    /// <summary>What the order asked for.</summary>
    [JsonPropertyName("action")]
    public string? Action { get; set; }

    /// <summary>One of <see cref="Done"/>, <see cref="Failed"/>, <see cref="Refused"/>.</summary>
    [JsonPropertyName("state")]
    public string State { get; set; } = string.Empty;

    /// <summary>The result line: the tail of the output when it ran, the reason when it did not.</summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }

    /// <summary>What happened during a root session the order closed, when it closed one.</summary>
    [JsonPropertyName("rootSession")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public RootSessionReport? RootSession { get; set; }

    /// <summary>When the answer was written.</summary>
    [JsonPropertyName("at")]
    public DateTimeOffset At { get; set; } = DateTimeOffset.UtcNow;

    /// <summary>
    /// What an order - under any spelling of it - is filed as, "-" when the id
    /// carries no hex digit at all. The order queue's own rule: one short
    /// safe file name, however an order spells its id, shared here so the
    /// host's answers look the same.
    /// </summary>
    public static string SafeId(string? id) => new string([.. (id ?? "").Where(char.IsAsciiHexDigit).Take(32)]).ToLowerInvariant() is { Length: > 0 } s ? s : "-";

    /// <summary>Records an answer, replacing any earlier one for the same order, keeping the last <see cref="Kept"/>.</summary>
    public static void Add(List<OrderOutcome> outcomes, OrderOutcome outcome)
    {
        // Drop any earlier answer first so a re-answered order moves to the end and counts once
        // toward Kept.
        outcomes.RemoveAll(o => o.Id == outcome.Id);
        outcomes.Add(outcome);
        // Trims from the front, the oldest answers: with 51 kept, RemoveRange(0, 1) drops the
        // first.
        if (outcomes.Count > Kept) outcomes.RemoveRange(0, outcomes.Count - Kept);
    }
}
