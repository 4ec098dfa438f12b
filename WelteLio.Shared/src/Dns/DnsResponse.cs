using System.Buffers.Binary;

namespace WelteLio.Shared.Dns;

/// A DNS response written in full - its header, the question asked back, and three record
/// sections.
///
/// RFC 1035 on the question: it "is carried in the query", so a responder sends it back;
/// RFC 9619: "any response MUST repeat the question exactly as it was in the query".
///
/// Names are written out in full, except a record owned by the question's name, which points
/// at the question.
public sealed class DnsResponse
{
    /// RFC 1035 2.3.4: a UDP message carries no more than 512 octets.
    public const int UdpLimit = 512;

    public ushort Id { get; init; }
    public byte Opcode { get; init; }
    public bool Authoritative { get; init; }
    public bool RecursionDesired { get; init; }
    /// The response code; the bits above the header's four are carried in the OPT record.
    public DnsResponseCode Code { get; init; }
    /// The query's question exactly as it was sent; null writes no question.
    public byte[] Question { get; init; }
    /// The name the question asked, lowercased - the same name a record carries in its Owner.
    public string QuestionName { get; init; }
    /// Whether an OPT record is appended to the additional section.
    public bool WithEdns { get; init; }
    /// Every section is dropped and TC is set, so the sender retries over TCP.
    public bool Truncated { get; private set; }

    public List<DnsRecord> Answers { get; init; } = [];
    public List<DnsRecord> Authority { get; init; } = [];
    public List<DnsRecord> Additional { get; init; } = [];

    /// The packet; one longer than `limit` octets is written again truncated.
    public byte[] Encode(int limit = int.MaxValue)
    {
        var packet = Write(false);
        if (packet.Length <= limit) return packet;
        // Truncated stays set after one oversized Encode, even on a later call with a larger
        // limit.
        Truncated = true;
        return Write(true);
    }

    private byte[] Write(bool truncated)
    {
        // On truncation all three record sections are dropped, but the question and any OPT record
        // are still written.
        var answers = truncated ? [] : Answers;
        var authority = truncated ? [] : Authority;
        var additional = truncated ? [] : Additional;
        var packet = new List<byte>(UdpLimit);
        var rcode = (int)Code;
        var flags = 0x8000 | ((Opcode & 0xF) << 11)
            | (Authoritative ? 0x0400 : 0)
            | (truncated ? 0x0200 : 0)
            | (RecursionDesired ? 0x0100 : 0)
            | (rcode & 0xF);
        WriteUInt16(packet, Id);
        WriteUInt16(packet, (ushort)flags);
        // The question count is 1 or 0, matching whether the saved question bytes are copied in.
        WriteUInt16(packet, (ushort)(Question != null ? 1 : 0));
        WriteUInt16(packet, (ushort)answers.Count);
        WriteUInt16(packet, (ushort)authority.Count);
        // The OPT record is counted in the additional section on top of the given records.
        WriteUInt16(packet, (ushort)(additional.Count + (WithEdns ? 1 : 0)));
        if (Question != null) packet.AddRange(Question);
        // A record owned by the question's name is written as a pointer to the question's name
        // right after the header (RFC 1035 4.1.4), so it carries the name exactly as it was asked.
        foreach (var record in answers.Concat(authority).Concat(additional))
        {
            // 0xC000 | 12 points at offset 12, where the question's name always starts, so it
            // holds only when a question was written.
            if (Question != null && string.Equals(record.Owner, QuestionName,
                StringComparison.OrdinalIgnoreCase))
                WriteUInt16(packet, 0xC000 | DnsQuery.HeaderSize);
            else
                packet.AddRange(EncodeName(record.Owner));
            WriteUInt16(packet, record.Type);
            // Class is always IN.
            WriteUInt16(packet, 1);
            WriteUInt32(packet, record.Ttl);
            WriteUInt16(packet, (ushort)record.Data.Length);
            packet.AddRange(record.Data);
        }
        if (WithEdns)
        {
            // RFC 6891 6.1.2's OPT pseudo-RR: the root name, its UDP payload size in place of a
            // class - 512 - and the rcode's extended bits (6.1.3) in the TTL, zero extended flags
            // and no options.
            packet.Add(0);
            WriteUInt16(packet, (ushort)DnsType.Opt);
            WriteUInt16(packet, UdpLimit);
            // Code 16 (BADVERS) puts 1 in the TTL's top byte and 0 in the header's four bits.
            WriteUInt32(packet, (uint)((rcode >> 4) << 24));
            WriteUInt16(packet, 0);
        }
        return packet.ToArray();
    }

    /// Writes a dotted name with length prefixes and no compression.
    public static byte[] EncodeName(string name)
    {
        var bytes = new List<byte>();
        // A trailing dot and empty labels are dropped, so "" and "." both give the single root
        // byte.
        foreach (var label in name.TrimEnd('.').Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            // ASCII replaces non-ASCII characters rather than failing, so such names are not
            // written byte for byte.
            var raw = System.Text.Encoding.ASCII.GetBytes(label);
            if (raw.Length > 63) throw new ArgumentException(
                $"The label '{label}' is longer than 63 bytes.", nameof(name));
            bytes.Add((byte)raw.Length);
            bytes.AddRange(raw);
        }
        bytes.Add(0);
        return bytes.ToArray();
    }

    private static void WriteUInt16(List<byte> output, int value)
    {
        output.Add((byte)(value >> 8));
        output.Add((byte)value);
    }
    private static void WriteUInt32(List<byte> output, uint value)
    {
        output.Add((byte)(value >> 24));
        output.Add((byte)(value >> 16));
        output.Add((byte)(value >> 8));
        output.Add((byte)value);
    }
}
