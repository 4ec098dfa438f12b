namespace WelteLio.Shared.Models.Chat;

/// <summary>
/// The lifecycle state of a detected tool call.
/// Drives both the visual presentation in the frontend and the
/// backend decision on whether to execute a function.
/// </summary>
public enum ToolCallState
{
    /// <summary>The AI has detected a tool call that requires user confirmation.</summary>
    PendingConfirmation,

    /// <summary>The frontend has requested execution and the backend is running it.</summary>
    Executing,

    /// <summary>The tool call has finished executing successfully.</summary>
    Completed,

    /// <summary>The tool call failed (exception or error response).</summary>
    Failed,

    /// <summary>
    /// The user clicked Confirm but the backend is waiting for the
    /// frontend to claim this tool call and call executeToolCall.
    /// Used when the WebSocket is not directly paired with the
    /// SSE connection that is streaming the AI response.
    /// </summary>
    AcceptedPendingExecution,

    /// <summary>The user rejected the tool call and it has been cancelled.</summary>
    RejectedPendingExecution,
}
