using System.Linq;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Maintenance;

/// <summary>
/// What happened while a host's storage was open for root, from the moment
/// it opened: which entries got back to whoever owns them, which were left
/// as they were, and what changed elsewhere. Reported on the wire cleaned
/// (<see cref="Sanitized"/>) and summed up in one reason line
/// (<see cref="Summary"/>).
/// </summary>
public sealed class RootSessionReport
{
    /// <summary>How many untouched paths are listed in full; the count says how many there are.</summary>
    public const int KeptPaths = 50;

    /// <summary>How long a single path is kept before it is cut.</summary>
    private const int PathLength = 300;

    /// <summary>When the session opened.</summary>
    [JsonPropertyName("since")]
    public DateTimeOffset Since { get; set; }

    /// <summary>Who the session belongs to; none when the tree carries none.</summary>
    [JsonPropertyName("owner")]
    public string? Owner { get; set; }

    /// <summary>How many entries were found out of place and restored to <see cref="Owner"/>: as many as were, not a rate.</summary>
    [JsonPropertyName("restored")]
    public int Restored { get; set; }

    /// <summary>Entries left as they were.</summary>
    [JsonPropertyName("skipped")]
    public List<string> Skipped { get; set; } = [];

    /// <summary>How many entries were left as they were, which <see cref="Skipped"/> lists only KeptPaths of.</summary>
    [JsonPropertyName("skippedCount")]
    public int SkippedCount { get; set; }

    /// <summary>
    /// Paths outside the storage modified while the session was open:
    /// never set back, just said.
    /// </summary>
    [JsonPropertyName("changed")]
    public List<string> Changed { get; set; } = [];

    /// <summary>How many such paths there were, which <see cref="Changed"/> lists only KeptPaths of.</summary>
    [JsonPropertyName("changedCount")]
    public int ChangedCount { get; set; }

    /// <summary>Why the tree could not be read for part of it, when it could not; the restoring and the counts are still valid.</summary>
    [JsonPropertyName("incomplete")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Incomplete { get; set; }

    /// <summary>
    /// What is reported on the wire: paths without control characters (they
    /// come from the host's filesystem and end up on an operator's screen),
    /// each cut at a length, the lists no longer than <see cref="KeptPaths"/>
    /// while the counts stay the real ones.
    /// </summary>
    public RootSessionReport Sanitized() => new()
    {
        Since = Since,
        Owner = Owner is null ? null : Clean(Owner, 32),
        Restored = Math.Max(0, Restored),
        Skipped = [.. Skipped.Take(KeptPaths).Select(p => Clean(p, PathLength))],
        SkippedCount = Math.Max(Math.Max(0, SkippedCount), Math.Min(Skipped.Count, KeptPaths)),
        Changed = [.. Changed.Take(KeptPaths).Select(p => Clean(p, PathLength))],
        ChangedCount = Math.Max(Math.Max(0, ChangedCount), Math.Min(Changed.Count, KeptPaths)),
        Incomplete = Incomplete is null ? null : Clean(Incomplete, PathLength),
    };

    /// <summary>The one reason line an operator sees: who had it and what came of it.</summary>
    public string Summary()
    {
        // Owner and Incomplete parts are left out when null, but the changed part is always there,
        // so the line is never empty.
        var parts = new List<string>();
        // Picks the singular only for exactly one: "1 entry", "0 entries", "3 entries".
        if (Owner is not null) parts.Add($"{Restored} entr{(Restored == 1 ? "y" : "ies")} of its storage back to {Owner}");
        if (SkippedCount > 0) parts.Add($"{SkippedCount} left as they were");
        // Zero reads as a statement rather than "0 files", so an operator sees the session was
        // clean outside storage.
        parts.Add(ChangedCount == 0 ? "no file changed outside its storage" : $"{ChangedCount} file{(ChangedCount == 1 ? "" : "s")} changed outside its storage while it was root");
        if (Incomplete is not null) parts.Add("not looked at everywhere: " + Incomplete);
        return string.Join("; ", parts);
    }

    /// <summary>
    /// Drops every control character before measuring, so the cut counts only what will print.
    /// </summary>
    private static string Clean(string text, int length)
    {
        // Removing rather than replacing control characters keeps a line break or escape in a
        // filesystem name from reaching the operator's screen.
        var printable = new string([.. text.Where(c => !char.IsControl(c))]);
        // The marker is added after the cut: a 300-character limit can return 303 characters.
        return printable.Length <= length ? printable : printable[..length] + "...";
    }
}
