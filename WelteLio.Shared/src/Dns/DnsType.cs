namespace WelteLio.Shared.Dns;

/// <summary>
/// DNS RR type codes (RFC 1035 §3.2.2, RFC 3596) — the values that sit on the wire.
/// </summary>
public static class DnsType
{
    public const ushort A = 1;
    public const ushort Ns = 2;
    public const ushort Soa = 6;
    public const ushort Aaaa = 28;
    /// <summary>
    /// OPT is the EDNS pseudo-record; it carries options, not answers.
    /// </summary>
    public const ushort Opt = 41;
    public const ushort Any = 255;
}
