using Grpc.Core;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Http.Errors;

/// <summary>
/// What a dashboard page says in its red bar.
///
/// A user reading a failed call needs none of the noise: the stack trace in full, or a raw gRPC status. Those
/// stay in the log, complete, with a correlation id that lines the two up. The page gets either the words a
/// *server* wrote about a refusal on purpose, which need no rewording, or this operation's own verb and no
/// detail.
/// </summary>
public static class PageErrors
{
    /// <summary>
    /// The text to show for a failed <paramref name="action"/>: a <see cref="WordedException"/>'s own message,
    /// the server's detail for one of the <see cref="WordedStatuses"/>, or else the generic line, whose
    /// correlation id is logged together with the full exception.
    /// </summary>
    public static string Describe(Exception ex, string action, ILogger logger)
    {
        // A WordedException's text was written for the page, so it is shown as it stands and
        // logged at Information with no stack trace, since it describes a state and not a defect.
        if (ex is WordedException worded)
        {
            logger?.LogInformation("{Action} refused: {Message}", action, worded.Message);
            return worded.Message;
        }

        // Only the four worded statuses with a non-blank detail show server text; a blank detail
        // falls through to the generic line, so the page never gets empty text.
        if (ex is RpcException rpc && WordedStatuses.Contains(rpc.StatusCode) && !string.IsNullOrWhiteSpace(rpc.Status.Detail))
        {
            // Here the server's own sentence is the thing the user needed to read — "no capability ... is
            // paired with this tool" says which one to pair, where "chat failed" says nothing.
            logger?.LogInformation("{Action} refused ({Status}): {Detail}", action, rpc.StatusCode, rpc.Status.Detail);
            return rpc.Status.Detail;
        }

        // The "N" format is 32 hex digits without hyphens; the first 12 are short enough for a
        // user to quote, and the same id goes into both the log entry and the page.
        var id = Guid.NewGuid().ToString("N")[..12];
        // Every branch calls the logger with ?., so a null logger still gets text back.
        logger?.LogError(ex, "{Action} failed (correlation id {CorrelationId})", action, id);
        return Generic(action, id);
    }

    public static string Generic(string action, string correlationId) =>
        $"{action} failed. Please try again; if it keeps failing, quote this reference: {correlationId}.";

    /// <summary>Authorisation, authentication, invalid input and refusal: the four a dashboard meets. Everything else gets the generic line, because everything else either isn't about a step the operator took or is the server's bug, and its text is not for a page.</summary>
    private static readonly HashSet<StatusCode> WordedStatuses =
        [StatusCode.PermissionDenied, StatusCode.InvalidArgument, StatusCode.FailedPrecondition, StatusCode.Unauthenticated];
}

/// <summary>
/// A failure whose text was written to be read on a dashboard: the operation refused to do what it was asked,
/// and the message says what would make it do it, e.g. "search's hybrid channel needs an embedder on this
/// host". Anything else a page bubbles keeps its exception, because beneath that sentence there is a bug with
/// a stack trace that somebody needs — the sentence describes a state, the trace names a defect.
/// </summary>
public sealed class WordedException(string message) : InvalidOperationException(message);
