/*
 * Immutable event record that carries text content tagged with session and user identifiers.
 */
namespace WelteLio.Shared.EventBus;

public record LlmContinuationReceivedEvent(string Content, string SessionId, string UserUid) : ChatEvent;
