using System;

using WelteLio.Grpc;
using WelteLio.Shared.Commands;

namespace WelteLio.Shared.Clients;

/// <summary>
///     What a command's stream reported about its own end: the exit code, or - had it been refused -
///     the reason, and how the Runner classified it. The exit code is private to a shell's stream,
///     so a caller waiting on a command through a store cannot read it off the document; this carries it over.
/// </summary>
public sealed class RunnerCommandEnd
{
    /// <summary>The stream marks a Shell blocked command this way.</summary>
    private const string BlockedPrefix = "Error: Command is blocked: ";

    /// <summary>Whether the stream said the command finished.</summary>
    public bool Completed { get; private set; }

    /// <summary>The command's exit code; <see langword="null" /> when the stream never said it finished.</summary>
    public int? ExitCode { get; private set; }

    /// <summary>The reason the Runner blocked the command; <see langword="null" /> when it ran.</summary>
    public string? BlockedReason { get; private set; }

    /// <summary>Whether the stream reported the command's end as an error - blocked, refused, or unable to run.</summary>
    public bool Refused { get; private set; }

    /// <summary>How the Runner classified the command: allowed, need_approval or blocked. <see langword="null" /> from an older Runner.</summary>
    public string? Classification { get; private set; }

    /// <summary>Reads one chunk from a shell's output stream.</summary>
    public void Observe(GrpcRunnerShellCommandOutput chunk)
    {
        // Chunks that do not mark the end carry nothing this records, so every field stays at its
        // default until the final chunk arrives.
        if (!chunk.IsComplete) return;

        Completed = true;
        ExitCode = chunk.ExitCode;

        // The verdict the Runner classified the command with. IsError alone cannot carry it: an
        // allowed command that failed to run is an error too, and only the verdict tells them apart.
        Refused = chunk.IsError;
        // The wire name or the exact CommandVerdict member name is accepted; anything else, or an
        // empty one from an older Runner, falls through to the text check below.
        if (TryParseVerdict(chunk.Classification, out CommandVerdict verdict))
        {
            Classification = NameOf(verdict);
            if (verdict == CommandVerdict.Blocked)
                BlockedReason = string.IsNullOrWhiteSpace(chunk.ClassificationReason)
                    ? "blocked by the Runner"
                    : chunk.ClassificationReason.Trim();
        }
        else if (chunk.IsError && chunk.Data.StartsWith(BlockedPrefix, StringComparison.Ordinal))
            BlockedReason = chunk.Data.Substring(BlockedPrefix.Length).Trim();
    }

    /// <summary>
    ///     How such a command ended, worded for the model in the result document: blocked, cancelled,
    ///     error (it could not run, or the Runner refused it), failed (it ran, non-zero), incomplete
    ///     (the stream ended without saying so), or ok.
    /// </summary>
    public string Outcome(bool cancelled = false, bool failedToCall = false)
    {
        // The order sets precedence: a block outranks cancellation, and an error outranks a
        // missing end or a non-zero exit code.
        if (BlockedReason != null) return "blocked";
        if (cancelled) return "cancelled";
        if (failedToCall || Refused) return "error";
        if (!Completed) return "incomplete";
        // A null exit code also lands here, but only after Completed has been checked.
        if (ExitCode != 0) return "failed";
        return "ok";
    }

    /// <summary>The verdict's wire name.</summary>
    public static string NameOf(CommandVerdict verdict) => verdict switch
    {
        CommandVerdict.Allowed => "allowed",
        CommandVerdict.NeedApproval => "need_approval",
        CommandVerdict.Blocked => "blocked",
        _ => "unknown",
    };

    /// <summary>Reads a verdict from its wire name, or from its exact member name.</summary>
    private static bool TryParseVerdict(string? value, out CommandVerdict verdict)
    {
        foreach (CommandVerdict candidate in Enum.GetValues(typeof(CommandVerdict)))
        {
            if (string.Equals(NameOf(candidate), value, StringComparison.Ordinal))
            {
                verdict = candidate;
                return true;
            }
        }
        return Enum.TryParse(value, ignoreCase: false, out verdict);
    }
}
