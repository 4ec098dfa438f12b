namespace WelteLio.Shared.EventBus;

/// <summary>The base of the events a chat session publishes on the event bus.</summary>
public abstract record ChatEvent;
