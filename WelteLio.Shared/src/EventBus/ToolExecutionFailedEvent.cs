namespace WelteLio.Shared.EventBus;

/// <summary>
/// Emitted when a tool call fails (exception during execution, timeout, etc.).
/// Used by the frontend to show a system message and update the
/// tool call card's visual state.
/// </summary>
/// <param name="ToolCallId">The unique identifier of the tool call (from the function call response).</param>
/// <param name="ToolName">The function name that was attempted.</param>
/// <param name="ErrorMessage">A description of what went wrong.</param>
/// <param name="SessionId">The chat session identifier (friendly session_id).</param>
/// <param name="UserUid">The user identifier (Talaryon.Toolbox TID).</param>
public record ToolExecutionFailedEvent(
    string ToolCallId,
    string ToolName,
    string ErrorMessage,
    string SessionId,
    string UserUid)
    : ChatEvent;
