using WelteLio.Shared.Models.Chat;

namespace WelteLio.Shared.EventBus;

/// <summary>
/// Emitted after the final token is received when the AI response contains
/// function/tool calls that require user confirmation before execution.
/// <para>
/// The backend does NOT auto-approve these calls.  System panels and the
/// frontend are notified via this event so that the UI can display confirm /
/// reject buttons.  The user's choice is delivered back through a separate
/// check—<c>POST /chat/execute-tools</c> or <c>POST /chat/reject-tools</c>.
/// </para>
/// <para>
/// Subscribers (e.g. WebSocket broadcaster, system message handler) receive
/// the event with all information needed to present the confirmation dialog.
/// </para>
/// </summary>
/// <param name="SessionId">The chat session identifier (friendly session_id).</param>
/// <param name="UserUid">The user identifier (Talaryon.Toolbox TID).</param>
/// <param name="PendingToolCalls">All tool calls that are awaiting user confirmation.</param>
/// <param name="OriginalMessage">The original user prompt that triggered the AI response.</param>
public record ToolCallsDetectedEvent(
    string SessionId,
    string UserUid,
    List<ToolCallInfo> PendingToolCalls,
    ChatMessage OriginalMessage)
    : ChatEvent;
