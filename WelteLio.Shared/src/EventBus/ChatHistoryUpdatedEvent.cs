/*
 * Immutable event record that carries only a session and a user identifier, with no history
 * content.
 */
namespace WelteLio.Shared.EventBus;

public record ChatHistoryUpdatedEvent(string SessionId, string UserUid) : ChatEvent;
