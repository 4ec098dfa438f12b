namespace WelteLio.Shared.EventBus;

/// <summary>
/// Emitted when a tool call completes successfully.
/// Used by the frontend to show a system message and update the
/// tool call card's visual state.
/// </summary>
/// <param name="ToolCallId">The unique identifier of the tool call (from the function call response).</param>
/// <param name="ToolName">The function name that was executed.</param>
/// <param name="Result">The function's output value (JSON string, or empty string for void/Task-returning functions).</param>
/// <param name="SessionId">The chat session identifier (friendly session_id).</param>
/// <param name="UserUid">The user identifier (Talaryon.Toolbox TID).</param>
public record ToolExecutionCompletedEvent(
    string ToolCallId,
    string ToolName,
    string Result,
    string SessionId,
    string UserUid)
    : ChatEvent;
