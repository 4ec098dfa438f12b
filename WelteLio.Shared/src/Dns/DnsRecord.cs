using System.Buffers.Binary;
using System.Net;

namespace WelteLio.Shared.Dns;

public sealed record DnsRecord(string Owner, ushort Type, uint Ttl, byte[] Data)
{
    /// <summary>
    /// The record type follows the address family: A for IPv4, AAAA for IPv6.
    /// </summary>
    public static DnsRecord Address(string owner, IPAddress address, uint ttl) =>
        new(owner, address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6
            ? (ushort)DnsType.Aaaa : (ushort)DnsType.A, ttl, address.GetAddressBytes());
    /// An NS record; the server's name is written in full.
    public static DnsRecord Ns(string owner, string target, uint ttl) =>
        new(owner, (ushort)DnsType.Ns, ttl, DnsResponse.EncodeName(target));
    /// A zone's SOA record, the one a negative answer carries so a resolver can take the negative
    /// TTL from it. The names are written in full, followed by the serial, refresh, retry, expire
    /// and minimum.
    public static DnsRecord Soa(string owner, string primary, string mailbox, uint serial,
        uint refresh, uint retry, uint expire, uint minimum,
        uint ttl)
    {
        var data = new List<byte>();
        data.AddRange(DnsResponse.EncodeName(primary));
        data.AddRange(DnsResponse.EncodeName(mailbox));
        // Five 32-bit fields, four bytes each.
        Span<byte> numbers = stackalloc byte[20];
        BinaryPrimitives.WriteUInt32BigEndian(numbers, serial);
        BinaryPrimitives.WriteUInt32BigEndian(numbers[4..], refresh);
        BinaryPrimitives.WriteUInt32BigEndian(numbers[8..], retry);
        BinaryPrimitives.WriteUInt32BigEndian(numbers[12..], expire);
        BinaryPrimitives.WriteUInt32BigEndian(numbers[16..], minimum);
        data.AddRange(numbers.ToArray());
        return new DnsRecord(owner, (ushort)DnsType.Soa, ttl, data.ToArray());
    }
}
