namespace WelteLio.Shared.EventBus;

/// <summary>
/// Emitted when a tool call starts executing on the backend.
/// Used by the frontend to show a system message and update the
/// tool call card's visual state.
/// </summary>
/// <param name="ToolCallId">The unique identifier of the tool call (from the function call response).</param>
/// <param name="ToolName">The function name being executed.</param>
/// <param name="Arguments">The JSON arguments string passed to the function.</param>
/// <param name="SessionId">The chat session identifier (friendly session_id).</param>
/// <param name="UserUid">The user identifier (Talaryon.Toolbox TID).</param>
public record ToolExecutionStartedEvent(
    string ToolCallId,
    string ToolName,
    string Arguments,
    string SessionId,
    string UserUid)
    : ChatEvent;
