namespace WelteLio.Shared;

/// <summary>What is expected of a peer: its host and, optionally, its service id.</summary>
public sealed record PeerExpectation(string Host, string? ServiceId = null);
