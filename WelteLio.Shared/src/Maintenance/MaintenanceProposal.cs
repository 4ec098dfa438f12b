using System.Linq;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// A policy one operator has proposed and that is waiting for others before
/// it takes effect. Stored beside the hosts (see
/// <see cref="MaintenanceProposalSource"/>), keyed by the document's own
/// serial: a second proposal with the same serial joins the first instead of
/// competing with it, and a different serial waits its turn.
/// </summary>
public sealed class MaintenanceProposal
{
    /// <summary>The ability proposing, signing and withdrawing one takes.</summary>
    public const string Permission = "maintenance:admin";

    /// <summary>How long the proposer's reason may be.</summary>
    public const int MaxReason = 500;

    /// <summary>
    /// Most proposals any one operator may have outstanding on a host at a
    /// time, so that one holder of <see cref="Permission"/> cannot keep
    /// filling the hosts' disk.
    /// </summary>
    public const int MaxOpen = 20;

    /// <summary>The reason as a message may carry it: text and line breaks, none too long, something to say.</summary>
    public static string? CleanReason(string? reason)
    {
        // Keeps line breaks but drops other control characters such as tabs and carriage returns
        // before trimming.
        var text = new string([.. (reason ?? "").Where(c => c == '\n' || !char.IsControl(c))]).Trim();
        // Null means unusable: empty after cleaning, or longer than MaxReason (500) characters.
        return text.Length is 0 or > MaxReason ? null : text;
    }

    /// <summary>The document that would take effect.</summary>
    [JsonPropertyName("document")]
    public SignedDocument Document { get; set; } = new();

    /// <summary>
    /// Expected to hold a value CleanReason accepted.
    /// </summary>
    [JsonPropertyName("reason")]
    public string Reason { get; set; } = string.Empty;
}

/// <summary>
/// How far a multi-operator change has come: waiting for more signatures,
/// taken in by the hosts, discarded because the standing document outgrew
/// it, or gone.
/// </summary>
public sealed class ProposalProgress
{
    /// <summary>
    /// Plain strings on the wire; Settled compares State against these values.
    /// </summary>
    public const string Waiting = "waiting", Published = "published", Discarded = "discarded", Gone = "gone";

    /// <summary>
    /// Compared by string, so ids must be spelled the same to match.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    /// <summary>One of <see cref="Waiting"/>, <see cref="Published"/>, <see cref="Discarded"/>, <see cref="Gone"/>.</summary>
    [JsonPropertyName("state")]
    public string State { get; set; } = Gone;

    /// <summary>What the proposal is for: a maintenance <see cref="Maintenance.MaintenancePolicy"/>, or an order.</summary>
    [JsonPropertyName("kind")]
    public string? Kind { get; set; }

    /// <summary>For display without decoding the document.</summary>
    [JsonPropertyName("title")]
    public string? Title { get; set; }

    /// <summary>An order's id, which every operator repeats to add themselves.</summary>
    [JsonPropertyName("orderId")]
    public string? OrderId { get; set; }

    /// <summary>The document's own number, in place of that id for policies.</summary>
    [JsonPropertyName("serial")]
    public long? Serial { get; set; }

    /// <summary>
    /// Compared against Needed to see how far the proposal has come.
    /// </summary>
    [JsonPropertyName("signedBy")]
    public List<string> SignedBy { get; set; } = [];

    /// <summary>
    /// How many signatures are required before the proposal takes effect.
    /// </summary>
    [JsonPropertyName("needed")]
    public int Needed { get; set; }

    /// <summary>Where the proposal stands on each named host.</summary>
    [JsonPropertyName("hosts")]
    public List<ProposalHostOutcome> Hosts { get; set; } = [];

    /// <summary>
    /// Null when no time has been set.
    /// </summary>
    [JsonPropertyName("at")]
    public DateTimeOffset? At { get; set; }

    /// <summary>
    /// Nothing further to wait for, so nothing further to ask about either:
    /// the proposal is over, or it is published and, for an order, every
    /// host it named has answered - a refusing host is an answer, not silence.
    /// </summary>
    [JsonIgnore]
    public bool Settled => State is Discarded or Gone
        || (State == Published && (Kind != "order" || Hosts.All(h => h.State != "open")));
}
