/*
 * Immutable event record that pairs one text chunk and a completion flag with session and user
 * identifiers.
 */
namespace WelteLio.Shared.EventBus;

public record ChatStreamChunkEvent(string Chunk, bool IsComplete, string SessionId, string UserUid) : ChatEvent;
