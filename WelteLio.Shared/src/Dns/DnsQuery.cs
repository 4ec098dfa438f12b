using System.Buffers.Binary;
using System.Text;

namespace WelteLio.Shared.Dns;

/// The part of an incoming query that every handler looks at: the header and the first question.
///
/// The question's bytes are kept as they were sent, so a handler can answer with the question
/// passed back exactly, without rewriting the name by hand.
public sealed class DnsQuery
{
    public const int HeaderSize = 12;
    public const ushort ClassInternet = 1;
    private const int MaxNameLength = 255;

    /// `TryParse` checks the packet's framing - nothing inside a resource record's data, which no
    /// handler reads.
    public static bool TryParse(ReadOnlySpan<byte> packet, out DnsQuery query)
    {
        query = null;
        if (packet.Length < HeaderSize) return false;
        // The id is read before any check on the flags, so even a query parsed no further keeps
        // its id for a reply.
        var id = BinaryPrimitives.ReadUInt16BigEndian(packet);
        var flags = BinaryPrimitives.ReadUInt16BigEndian(packet[2..]);
        // A response is rejected outright, never answered, so two servers cannot bounce packets
        // off each other.
        if ((flags & 0x8000) != 0) return false; // A response, not a query.

        var opcode = (byte)((flags >> 11) & 0xF);
        var recursionDesired = (flags & 0x0100) != 0;
        // Only opcode 0 has a question section this parser reads; any other opcode comes back with
        // the header alone, and Labels stays empty.
        if (opcode != 0)
        {
            // Not a standard query: only the header is kept.
            query = new DnsQuery { Id = id, Opcode = opcode, RecursionDesired = recursionDesired };
            return true;
        }

        var questions = BinaryPrimitives.ReadUInt16BigEndian(packet[4..]);
        var answers = BinaryPrimitives.ReadUInt16BigEndian(packet[6..]);
        var authorities = BinaryPrimitives.ReadUInt16BigEndian(packet[8..]);
        var additionals = BinaryPrimitives.ReadUInt16BigEndian(packet[10..]);
        // The additional count is not checked here, since EDNS arrives as an additional record.
        if (questions != 1 || answers != 0 || authorities != 0)
        {
            // A query carries exactly one question (RFC 9619) and no answer or authority records.
            query = new DnsQuery { Id = id, RecursionDesired = recursionDesired, FormatError = true };
            return true;
        }

        var offset = HeaderSize;
        // A name is read and lowercased before its type and class; the extra four bytes of type
        // and class must fit, or the packet is dropped.
        if (!TryReadQuestionName(packet, ref offset, out var labels, out var plain) ||
            offset + 4 > packet.Length)
            return false;
        var questionType = BinaryPrimitives.ReadUInt16BigEndian(packet[offset..]);
        var questionClass = BinaryPrimitives.ReadUInt16BigEndian(packet[(offset + 2)..]);
        offset += 4;

        // The slice runs from the end of the header through type and class, so Question holds the
        // name in its sent case, e.g. 3www7example3com0 plus four bytes.
        var question = packet[HeaderSize..offset].ToArray();
        Edns edns = null;
        var malformedEdns = false;
        for (var i = 0; i < additionals; i++)
        {
            var start = offset;
            // Additional records may compress their owners, so they are skipped with the
            // pointer-aware reader rather than the question's.
            if (!TrySkipName(packet, ref offset) || offset + 10 > packet.Length) return false;
            var recordType = BinaryPrimitives.ReadUInt16BigEndian(packet[offset..]);
            var recordClass = BinaryPrimitives.ReadUInt16BigEndian(packet[(offset + 2)..]);
            var flagsAndVersion = BinaryPrimitives.ReadUInt32BigEndian(packet[(offset + 4)..]);
            var dataLength = BinaryPrimitives.ReadUInt16BigEndian(packet[(offset + 8)..]);
            // A first byte of zero means the owner is the root name, the only owner an OPT may
            // have.
            var rootOwner = packet[start] == 0;
            offset += 10;
            if (offset + dataLength > packet.Length) return false;
            offset += dataLength;
            if (recordType != (ushort)DnsType.Opt) continue;
            // RFC 6891 6.1.1: at most one OPT, owned by the root. Its class is the sender's UDP
            // payload size, its TTL carries the EDNS version and the DO bit. A second OPT, or one
            // with another owner, is a format error.
            if (edns != null || !rootOwner) malformedEdns = true;
            // The version is the TTL's second byte; the DO bit is bit 15 of the TTL. A second OPT
            // still replaces the first, but FormatError is set.
            edns = new Edns(recordClass, (byte)(flagsAndVersion >> 16), (flagsAndVersion & 0x8000) != 0);
        }

        // The counts must account for every byte; a packet longer than its records is not parsed.
        if (offset != packet.Length) return false; // Trailing bytes.

        query = new DnsQuery
        {
            Id = id,
            RecursionDesired = recursionDesired,
            FormatError = malformedEdns,
            Labels = labels,
            IsPlainName = plain,
            Type = questionType,
            Class = questionClass,
            Question = question,
            Edns = edns
        };
        return true;
    }

    /// A query for one name and type, in class IN.
    public static byte[] Create(ushort id, string name, ushort type)
    {
        // Twelve header bytes: the id, zero flags, one question and no other records.
        var packet = new List<byte>
            { (byte)(id >> 8), (byte)id, 0, 0, 0, 1, 0, 0, 0, 0, 0, 0 };
        packet.AddRange(DnsResponse.EncodeName(name));
        packet.AddRange([(byte)(type >> 8), (byte)type, 0, (byte)ClassInternet]);
        return packet.ToArray();
    }

    /// Reads the header of a response to the query with the given id: its response code, whether
    /// it is authoritative, and how many answers it carries.
    public static bool TryReadAnswer(ReadOnlySpan<byte> packet, ushort id,
        out DnsResponseCode code, out int answers, out bool authoritative)
    {
        code = DnsResponseCode.ServerFailure;
        answers = 0;
        authoritative = false;
        if (packet.Length < HeaderSize || BinaryPrimitives.ReadUInt16BigEndian(packet) != id)
            return false;
        var flags = BinaryPrimitives.ReadUInt16BigEndian(packet[2..]);
        if ((flags & 0x8000) == 0) return false;
        // Only the low four bits of the code are read; extended bits in an OPT record are not.
        code = (DnsResponseCode)(flags & 0xF);
        authoritative = (flags & 0x0400) != 0;
        answers = BinaryPrimitives.ReadUInt16BigEndian(packet[6..]);
        return true;
    }

    /// A question's name is a sequence of length-prefixed labels: the labels are lowercased -
    /// names are case-insensitive (RFC 1035 2.3.3) - and `plain` says whether every byte of every
    /// label is a letter, a digit, `-` or `_`.
    private static bool TryReadQuestionName(ReadOnlySpan<byte> packet, ref int offset,
        out List<string> labels, out bool plain)
    {
        labels = [];
        plain = true;
        // RFC 1035 3.1: the whole name is 255 octets at most - a length byte per label, and the
        // root's on the end.
        var length = 1;
        while (true)
        {
            if (offset >= packet.Length) return false;
            var prefix = packet[offset];
            if (prefix == 0) { offset++; return true; }
            // No compression pointers in a question.
            if (prefix > 63) return false;
            length += prefix + 1;
            if (length > MaxNameLength || offset + 1 + prefix > packet.Length) return false;
            var raw = packet.Slice(offset + 1, prefix);
            foreach (var b in raw)
                plain &= b is >= (byte)'A' and <= (byte)'Z' or >= (byte)'a' and <= (byte)'z'
                    or >= (byte)'0' and <= (byte)'9' or (byte)'-' or (byte)'_';
            labels.Add(Encoding.Latin1.GetString(raw).ToLowerInvariant());
            offset += 1 + prefix;
        }
    }
    private static bool TrySkipName(ReadOnlySpan<byte> packet, ref int offset)
    {
        // RFC 1035 3.1: 255 octets at most, counted as the name is stored - a length byte each
        // and the root's at the end.
        var length = 1;
        while (true)
        {
            if (offset >= packet.Length) return false;
            var prefix = packet[offset];
            if (prefix == 0) { offset++; return true; }
            if ((prefix & 0xC0) == 0xC0)
            {
                // RFC 1035 4.1.4: a pointer backwards, naming where the rest of this name is.
                if (offset + 2 > packet.Length) return false;
                var target = BinaryPrimitives.ReadUInt16BigEndian(packet[offset..]) & 0x3FFF;
                // Only strictly backward pointers are allowed, which rules out loops; a pointer
                // ends the name.
                if (target >= offset) return false;
                offset += 2;
                return true;
            }
            if (prefix > 63) return false;
            length += prefix + 1;
            if (length > MaxNameLength || offset + 1 + prefix > packet.Length) return false;
            offset += 1 + prefix;
        }
    }

    public ushort Id { get; private init; }
    public byte Opcode { get; private init; }
    public bool RecursionDesired { get; private init; }
    /// The query broke the rules of its framing: not exactly one question, answer or authority
    /// records, or a malformed OPT record.
    public bool FormatError { get; private init; }
    /// The question's name, labels joined by dots and lowercased. Empty for the root.
    public string Name => string.Join('.', Labels);
    /// The question's name, one lowercased label at a time.
    public IReadOnlyList<string> Labels { get; private init; } = [];
    public bool IsPlainName { get; private init; }
    public ushort Type { get; private init; }
    public ushort Class { get; private init; }
    /// The question's bytes as the sender wrote them - name, type and class. Kept so an answer
    /// can be built that repeats it exactly, without the handler ever rebuilding a name itself.
    public byte[] Question { get; private init; } = [];
    public Edns Edns { get; private init; }
}
