namespace WelteLio.Shared.Dns;

/// <summary>The OPT pseudo-record's rdata: the EDNS UDP payload size, version and DO bit.</summary>
/// <param name="PayloadSize">Advertised UDP payload size (2 octets).</param>
/// <param name="Version">EDNS version.</param>
/// <param name="DnssecOk">DO bit — "I understand DNSSEC; send me RRSIGs".</param>
public sealed record Edns(ushort PayloadSize, byte Version, bool DnssecOk);
