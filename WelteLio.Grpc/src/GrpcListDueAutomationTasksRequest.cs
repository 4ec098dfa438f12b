/*
 * Holds a request with a token string, a time string and an integer limit, and converts it to and
 * from the protobuf binary wire format. Serialization goes through InternalWriteTo, which writes
 * only fields holding non-default values, and CalculateSize must count exactly the same bytes for
 * each field. Parsing through the shared Parser or MergeFrom(CodedInputStream) reaches
 * InternalMergeFrom, which overwrites known fields and keeps unrecognized ones in _unknownFields
 * so they are written back out unchanged. Equality, hashing and cloning all include those unknown
 * fields.
 */
using System;
using System.Diagnostics;
using Google.Protobuf;
using Google.Protobuf.Reflection;

namespace WelteLio.Grpc;

/// <summary>
/// gRPC request listing the automation tasks that are due at a given time.
/// </summary>
[DebuggerDisplay("{ToString(),nq}")]
public sealed class GrpcListDueAutomationTasksRequest
    : IMessage<GrpcListDueAutomationTasksRequest>, IEquatable<GrpcListDueAutomationTasksRequest>,
      IDeepCloneable<GrpcListDueAutomationTasksRequest>, IBufferMessage
{
    /// <summary>
    /// Field 1 fits in a one-byte tag, while fields 101 and 102 need two-byte tags, which is why
    /// CalculateSize adds 1 for Token but 2 for Now and Max.
    /// </summary>
    public const int TokenFieldNumber = 1;
    public const int NowFieldNumber = 101;
    public const int MaxFieldNumber = 102;

    private static readonly MessageParser<GrpcListDueAutomationTasksRequest> _parser =
        new MessageParser<GrpcListDueAutomationTasksRequest>(() => new GrpcListDueAutomationTasksRequest());

    /// <summary>
    /// Stays null until a tag this class does not recognise is parsed or merged in.
    /// </summary>
    private UnknownFieldSet _unknownFields;
    private string token_ = "";
    private string now_ = "";
    private int max_;

    public static MessageParser<GrpcListDueAutomationTasksRequest> Parser => _parser;

    public static MessageDescriptor Descriptor => MemoryMessagesReflection.Descriptor.MessageTypes[50];

    MessageDescriptor IMessage.Descriptor => Descriptor;

    public GrpcListDueAutomationTasksRequest()
    {
    }

    /// <summary>
    /// Strings are immutable, so sharing them is enough; the unknown fields are cloned so the copy
    /// does not share that set with the original.
    /// </summary>
    public GrpcListDueAutomationTasksRequest(GrpcListDueAutomationTasksRequest other) : this()
    {
        token_ = other.token_;
        now_ = other.now_;
        max_ = other.max_;
        _unknownFields = UnknownFieldSet.Clone(other._unknownFields);
    }

    public GrpcListDueAutomationTasksRequest Clone() => new GrpcListDueAutomationTasksRequest(this);

    public string Token
    {
        get => token_;
        // Null is rejected with an exception; the empty string is the unset value.
        set => token_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public string Now
    {
        get => now_;
        set => now_ = ProtoPreconditions.CheckNotNull(value, "value");
    }

    public int Max
    {
        get => max_;
        set => max_ = value;
    }

    public override bool Equals(object other) => Equals(other as GrpcListDueAutomationTasksRequest);

    public bool Equals(GrpcListDueAutomationTasksRequest other)
    {
        if (other is null) return false;
        if (ReferenceEquals(other, this)) return true;
        if (Token != other.Token) return false;
        if (Now != other.Now) return false;
        if (Max != other.Max) return false;
        return Equals(_unknownFields, other._unknownFields);
    }

    public override int GetHashCode()
    {
        int hash = 1;
        // Default values are skipped, mirroring the fields that would actually be written.
        if (Token.Length != 0) hash ^= Token.GetHashCode();
        if (Now.Length != 0) hash ^= Now.GetHashCode();
        if (Max != 0) hash ^= Max.GetHashCode();
        if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
        return hash;
    }

    public override string ToString() => JsonFormatter.ToDiagnosticString(this);

    public void WriteTo(CodedOutputStream output)
    {
        output.WriteRawMessage(this);
    }

    void IBufferMessage.InternalWriteTo(ref WriteContext output)
    {
        if (Token.Length != 0)
        {
            output.WriteRawTag(10);
            output.WriteString(Token);
        }
        if (Now.Length != 0)
        {
            // Tag 810 is field 101 shifted left three bits with wire type 2; encoded as a varint
            // it becomes the bytes 170 then 6.
            output.WriteRawTag(170, 6);
            output.WriteString(Now);
        }
        if (Max != 0)
        {
            // Tag 816 is 102 << 3 with wire type 0 for a varint, giving the bytes 176 and 6.
            output.WriteRawTag(176, 6);
            output.WriteInt32(Max);
        }
        _unknownFields?.WriteTo(ref output);
    }

    public int CalculateSize()
    {
        int size = 0;
        if (Token.Length != 0) size += 1 + CodedOutputStream.ComputeStringSize(Token);
        if (Now.Length != 0) size += 2 + CodedOutputStream.ComputeStringSize(Now);
        if (Max != 0) size += 2 + CodedOutputStream.ComputeInt32Size(Max);
        if (_unknownFields != null) size += _unknownFields.CalculateSize();
        return size;
    }

    public void MergeFrom(GrpcListDueAutomationTasksRequest other)
    {
        if (other == null) return;
        // Only non-default values overwrite, so a merge never clears a field back to empty or
        // zero.
        if (other.Token.Length != 0) Token = other.Token;
        if (other.Now.Length != 0) Now = other.Now;
        if (other.Max != 0) Max = other.Max;
        _unknownFields = UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    public void MergeFrom(CodedInputStream input)
    {
        input.ReadRawMessage(this);
    }

    void IBufferMessage.InternalMergeFrom(ref ParseContext input)
    {
        uint tag;
        while ((tag = input.ReadTag()) != 0)
        {
            // Wire type 4 ends a group; returning leaves the rest of the input to the caller
            // parsing the enclosing group.
            if ((tag & 7) == 4)
            {
                return;
            }
            switch (tag)
            {
                case 10:
                    Token = input.ReadString();
                    break;
                case 810:
                    Now = input.ReadString();
                    break;
                case 816:
                    Max = input.ReadInt32();
                    break;
                default:
                    _unknownFields = UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
                    break;
            }
        }
    }
}
