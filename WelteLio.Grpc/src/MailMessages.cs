#pragma warning disable 1591, 0612, 3021, 8981

using pb = global::Google.Protobuf;

namespace WelteLio.Grpc
{
    // ── GrpcMailAccount ───────────────────────────────────────────────────
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class GrpcMailAccount : pb::IMessage<GrpcMailAccount>, pb::IBufferMessage
    {
        /// <summary>
        /// The parser's factory makes a fresh empty account for each parse, so parsed messages
        /// never share state with each other.
        /// </summary>
        private static readonly pb::MessageParser<GrpcMailAccount> _parser = new pb::MessageParser<GrpcMailAccount>(() => new GrpcMailAccount());
        /// <summary>
        /// Holds tags this class does not recognise, so data written by a newer schema survives a
        /// parse and a rewrite. It stays null until the first unknown tag arrives, and every member
        /// that reads it checks for null first.
        /// </summary>
        private pb::UnknownFieldSet _unknownFields;

        /// <summary>
        /// Entry point for decoding, for example GrpcMailAccount.Parser.ParseFrom(bytes), which
        /// runs InternalMergeFrom on a new instance.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<GrpcMailAccount> Parser { get { return _parser; } }

        /// <summary>
        /// Index 1 must match this message's position in the message list of
        /// MailMessagesReflection.Descriptor. ToString's JSON output and any reflection-based code
        /// use the field layout found there, so a wrong index would give them another message's
        /// fields.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::Reflection.MessageDescriptor Descriptor { get { return MailMessagesReflection.Descriptor.MessageTypes[1]; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pb::Reflection.MessageDescriptor pb::IMessage.Descriptor { get { return Descriptor; } }

        /// <summary>
        /// All strings start out empty and all flags false, which is the unset state for every
        /// field.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailAccount() { }

        /// <summary>
        /// Copies every field. The strings can be shared because .NET strings are immutable, and
        /// UnknownFieldSet.Clone gives the copy its own unknown-field set, so a later merge into
        /// one instance does not affect the other. A new field needs a line here, or clones will
        /// silently drop it.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailAccount(GrpcMailAccount other) : this()
        {
            label_     = other.label_;
            name_      = other.name_;
            isPersonal_ = other.isPersonal_;
            isReadOnly_ = other.isReadOnly_;
            canRead_    = other.canRead_;
            canMove_    = other.canMove_;
            canDelete_  = other.canDelete_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailAccount Clone() { return new GrpcMailAccount(this); }

        /// <summary>
        /// These are the wire field numbers. Each appears again inside the raw tags used below,
        /// where tag = number × 8 + wire type, so Label's field 1 with length-delimited type 2
        /// becomes tag 10. Changing a number without also changing those tags breaks the encoding.
        /// </summary>
        public const int LabelFieldNumber      = 1;
        public const int NameFieldNumber       = 2;
        public const int IsPersonalFieldNumber = 3;
        public const int IsReadOnlyFieldNumber = 4;
        public const int CanReadFieldNumber    = 5;
        public const int CanMoveFieldNumber    = 6;
        public const int CanDeleteFieldNumber  = 7;

        /// <summary>
        /// Never null. The setter rejects null, which lets Equals, GetHashCode and the writers call
        /// Length without a null check.
        /// </summary>
        private string label_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Label
        {
            get { return label_; }
            // ProtoPreconditions.CheckNotNull throws ArgumentNullException on null, so clearing
            // the field means assigning "" rather than null.
            set { label_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        private string name_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Name
        {
            get { return name_; }
            set { name_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// The five flags below are plain bools. Only a true value reaches the wire, because false
        /// is the default and is left out.
        /// </summary>
        private bool isPersonal_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool IsPersonal
        {
            get { return isPersonal_; }
            set { isPersonal_ = value; }
        }

        private bool isReadOnly_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool IsReadOnly
        {
            get { return isReadOnly_; }
            set { isReadOnly_ = value; }
        }

        private bool canRead_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CanRead
        {
            get { return canRead_; }
            set { canRead_ = value; }
        }

        private bool canMove_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CanMove
        {
            get { return canMove_; }
            set { canMove_ = value; }
        }

        private bool canDelete_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CanDelete
        {
            get { return canDelete_; }
            set { canDelete_ = value; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) { return Equals(other as GrpcMailAccount); }

        /// <summary>
        /// Fields are compared by value in declaration order, and the first difference returns
        /// false. Two accounts with identical known fields can still be unequal if one of them
        /// carries unknown fields the other lacks.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(GrpcMailAccount other)
        {
            // A null argument, which also arrives here from Equals(object) when the other object
            // is not a GrpcMailAccount, is never equal.
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Label       != other.Label)       return false;
            if (Name        != other.Name)        return false;
            if (IsPersonal  != other.IsPersonal)  return false;
            if (IsReadOnly  != other.IsReadOnly)  return false;
            if (CanRead     != other.CanRead)     return false;
            if (CanMove     != other.CanMove)     return false;
            if (CanDelete   != other.CanDelete)   return false;
            // Object.Equals handles the case where both sets are null and is true there. It is
            // false when only one of them is null.
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Keeps the contract with Equals: instances that are equal give the same hash. Default
        /// values are skipped, so an empty Label and an unset Label hash the same, as they must.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            // The hash starts at 1 and XORs in each set field's hash. For example, with only
            // CanRead true the result is 1 ^ true.GetHashCode().
            int hash = 1;
            if (Label.Length != 0)       hash ^= Label.GetHashCode();
            if (Name.Length != 0)        hash ^= Name.GetHashCode();
            if (IsPersonal)              hash ^= IsPersonal.GetHashCode();
            if (IsReadOnly)              hash ^= IsReadOnly.GetHashCode();
            if (CanRead)                 hash ^= CanRead.GetHashCode();
            if (CanMove)                 hash ^= CanMove.GetHashCode();
            if (CanDelete)               hash ^= CanDelete.GetHashCode();
            if (_unknownFields != null)  hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        /// <summary>
        /// Produces JSON through the descriptor. The DebuggerDisplay attribute on the class shows
        /// this string in the debugger.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() { return pb::JsonFormatter.ToDiagnosticString(this); }

        /// <summary>
        /// CodedOutputStream.WriteRawMessage routes to InternalWriteTo through IBufferMessage, so
        /// the encoding logic lives in one place.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Writes fields in ascending field number, each as a raw tag followed by its value, and
        /// skips any field that holds its default. Every byte written here has to be counted by
        /// CalculateSize.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            // Tag 10 is field 1 with wire type 2 and tag 18 is field 2 with wire type 2.
            // WriteString puts the UTF-8 byte length first, then the bytes.
            if (Label.Length != 0)      { output.WriteRawTag(10); output.WriteString(Label); }
            if (Name.Length != 0)       { output.WriteRawTag(18); output.WriteString(Name); }
            // Tags 24 through 56 are fields 3 to 7 with wire type 0 (varint). A true bool is
            // written as the single byte 1.
            if (IsPersonal)             { output.WriteRawTag(24); output.WriteBool(IsPersonal); }
            if (IsReadOnly)             { output.WriteRawTag(32); output.WriteBool(IsReadOnly); }
            if (CanRead)                { output.WriteRawTag(40); output.WriteBool(CanRead); }
            if (CanMove)                { output.WriteRawTag(48); output.WriteBool(CanMove); }
            if (CanDelete)              { output.WriteRawTag(56); output.WriteBool(CanDelete); }
            // Unknown fields go last, in the form they were read, so a parse-and-write round trip
            // keeps data this class cannot interpret.
            if (_unknownFields != null) _unknownFields.WriteTo(ref output);
        }

        /// <summary>
        /// Must give exactly the byte count InternalWriteTo produces, because the library uses it
        /// to size buffers and length prefixes. Any field added to the writer needs a matching line
        /// here.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            // For Label "Work": ComputeStringSize gives 1 length byte + 4 UTF-8 bytes = 5, plus 1
            // tag byte, so 6 in total.
            if (Label.Length != 0)      size += 1 + pb::CodedOutputStream.ComputeStringSize(Label);
            if (Name.Length != 0)       size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
            // A true flag costs 2 bytes: one tag byte (24 to 56 each fit in one byte) and one
            // value byte.
            if (IsPersonal)             size += 2;
            if (IsReadOnly)             size += 2;
            if (CanRead)                size += 2;
            if (CanMove)                size += 2;
            if (CanDelete)              size += 2;
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// Overlays another account onto this one. Only non-default values in other are copied. An
        /// empty string or a false flag in other therefore cannot clear a value already set here:
        /// merging CanDelete=false into an account with CanDelete=true leaves it true.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(GrpcMailAccount other)
        {
            // Merging null does nothing and does not throw.
            if (other == null) return;
            if (other.Label.Length != 0)  Label  = other.Label;
            if (other.Name.Length != 0)   Name   = other.Name;
            if (other.IsPersonal)         IsPersonal = other.IsPersonal;
            if (other.IsReadOnly)         IsReadOnly = other.IsReadOnly;
            if (other.CanRead)            CanRead    = other.CanRead;
            if (other.CanMove)            CanMove    = other.CanMove;
            if (other.CanDelete)          CanDelete  = other.CanDelete;
            // Appends other's unknown fields to this instance's set, creating the set if it was
            // null.
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// ReadRawMessage drives InternalMergeFrom, so reading from a stream and reading through
        /// Parser decode the same way.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) { input.ReadRawMessage(this); }

        /// <summary>
        /// Reads tags until ReadTag returns 0 at the end of the input. Each known tag overwrites
        /// its field, so when a tag appears twice the later value wins. Fields missing from the
        /// input keep their current values, which is why merging into an existing instance only
        /// changes what is present.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // Wire type 4 marks the end of a group. When this message is read as part of a
                // group, that tag ends the message instead of being stored as unknown data.
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    // Each case matches the whole tag, wire type included. A field 1 that arrives
                    // with another wire type falls through to default and is kept as unknown data
                    // rather than read as Label.
                    case 10u: Label = input.ReadString(); break;
                    case 18u: Name  = input.ReadString(); break;
                    case 24u: IsPersonal = input.ReadBool(); break;
                    case 32u: IsReadOnly = input.ReadBool(); break;
                    case 40u: CanRead    = input.ReadBool(); break;
                    case 48u: CanMove    = input.ReadBool(); break;
                    case 56u: CanDelete  = input.ReadBool(); break;
                    // Any other tag, for example 64 (field 8, varint), is read and stored whole,
                    // so it is written back out by InternalWriteTo.
                    default:  _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input); break;
                }
            }
        }
    }

    // ── GrpcMailFolder ────────────────────────────────────────────────────
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class GrpcMailFolder : pb::IMessage<GrpcMailFolder>, pb::IBufferMessage
    {
        /// <summary>
        /// Same parser pattern as the account: one new empty folder per parse.
        /// </summary>
        private static readonly pb::MessageParser<GrpcMailFolder> _parser = new pb::MessageParser<GrpcMailFolder>(() => new GrpcMailFolder());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<GrpcMailFolder> Parser { get { return _parser; } }

        /// <summary>
        /// Index 2 in MailMessagesReflection's message list must be this folder's entry, for the
        /// same reason as the account's index 1.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::Reflection.MessageDescriptor Descriptor { get { return MailMessagesReflection.Descriptor.MessageTypes[2]; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pb::Reflection.MessageDescriptor pb::IMessage.Descriptor { get { return Descriptor; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailFolder() { }

        /// <summary>
        /// Copies all seven fields and clones the unknown-field set, so the two instances can be
        /// changed independently afterwards.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailFolder(GrpcMailFolder other) : this()
        {
            id_         = other.id_;
            name_       = other.name_;
            role_       = other.role_;
            total_      = other.total_;
            unread_     = other.unread_;
            canMoveInto_   = other.canMoveInto_;
            canRemoveFrom_ = other.canRemoveFrom_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailFolder Clone() { return new GrpcMailFolder(this); }

        /// <summary>
        /// Wire numbers for the folder. Id, Name and Role are length-delimited (tags 10, 18, 26),
        /// Total and Unread are varints (32, 40), and the two flags are varints (48, 56).
        /// </summary>
        public const int IdFieldNumber         = 1;
        public const int NameFieldNumber       = 2;
        public const int RoleFieldNumber       = 3;
        public const int TotalFieldNumber      = 4;
        public const int UnreadFieldNumber     = 5;
        public const int CanMoveIntoFieldNumber   = 6;
        public const int CanRemoveFromFieldNumber = 7;

        /// <summary>
        /// Id, Name and Role are never null, because each setter rejects null, and an empty value
        /// counts as unset.
        /// </summary>
        private string id_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Id
        {
            get { return id_; }
            set { id_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        private string name_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Name
        {
            get { return name_; }
            set { name_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        private string role_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Role
        {
            get { return role_; }
            set { role_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        /// <summary>
        /// Total and Unread are signed 32-bit values, and zero counts as unset. A folder that
        /// really has zero messages is therefore left off the wire and reads back as 0 anyway.
        /// </summary>
        private int total_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int Total
        {
            get { return total_; }
            set { total_ = value; }
        }

        private int unread_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int Unread
        {
            get { return unread_; }
            set { unread_ = value; }
        }

        private bool canMoveInto_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CanMoveInto
        {
            get { return canMoveInto_; }
            set { canMoveInto_ = value; }
        }

        private bool canRemoveFrom_;
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool CanRemoveFrom
        {
            get { return canRemoveFrom_; }
            set { canRemoveFrom_ = value; }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) { return Equals(other as GrpcMailFolder); }

        /// <summary>
        /// Compares all seven fields and then the unknown fields. Counts are compared by value, so
        /// two snapshots of one folder with different Unread values are unequal.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(GrpcMailFolder other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Id      != other.Id)      return false;
            if (Name    != other.Name)    return false;
            if (Role    != other.Role)    return false;
            if (Total   != other.Total)   return false;
            if (Unread  != other.Unread)  return false;
            if (CanMoveInto   != other.CanMoveInto)   return false;
            if (CanRemoveFrom != other.CanRemoveFrom) return false;
            // Equal known fields are not enough: the unknown-field sets have to match as well, and
            // two null sets count as matching.
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// XOR of the hashes of the set fields, starting from 1. Skipping zeros and empties keeps
        /// the hash consistent with Equals, since those values are never stored on the wire.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (Id.Length != 0)    hash ^= Id.GetHashCode();
            if (Name.Length != 0)  hash ^= Name.GetHashCode();
            if (Role.Length != 0)  hash ^= Role.GetHashCode();
            // A Total of 0 adds nothing, so a folder whose only non-default field is Total=0
            // hashes to 1, like an empty folder message.
            if (Total != 0)        hash ^= Total.GetHashCode();
            if (Unread != 0)       hash ^= Unread.GetHashCode();
            if (CanMoveInto)       hash ^= CanMoveInto.GetHashCode();
            if (CanRemoveFrom)     hash ^= CanRemoveFrom.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() { return pb::JsonFormatter.ToDiagnosticString(this); }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Same layout as the account writer: ascending field order, defaults skipped, unknown
        /// fields last. Total and Unread use WriteInt32, which writes a negative value as a
        /// ten-byte sign-extended varint.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            if (Id.Length != 0)    { output.WriteRawTag(10); output.WriteString(Id); }
            if (Name.Length != 0)  { output.WriteRawTag(18); output.WriteString(Name); }
            if (Role.Length != 0)  { output.WriteRawTag(26); output.WriteString(Role); }
            // Tag 32 is field 4, varint. For Total 300 the value is written as the two bytes 0xAC
            // 0x02.
            if (Total != 0)        { output.WriteRawTag(32); output.WriteInt32(Total); }
            if (Unread != 0)       { output.WriteRawTag(40); output.WriteInt32(Unread); }
            if (CanMoveInto)       { output.WriteRawTag(48); output.WriteBool(CanMoveInto); }
            if (CanRemoveFrom)     { output.WriteRawTag(56); output.WriteBool(CanRemoveFrom); }
            if (_unknownFields != null) _unknownFields.WriteTo(ref output);
        }

        /// <summary>
        /// Has to stay in step with InternalWriteTo byte for byte, as any length prefix for this
        /// message comes from this number.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (Id.Length != 0)    size += 1 + pb::CodedOutputStream.ComputeStringSize(Id);
            if (Name.Length != 0)  size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
            if (Role.Length != 0)  size += 1 + pb::CodedOutputStream.ComputeStringSize(Role);
            // For Total 300: ComputeInt32Size gives 2, plus 1 tag byte, so 3. A negative Total
            // takes 10 value bytes, so 11 in total.
            if (Total != 0)        size += 1 + pb::CodedOutputStream.ComputeInt32Size(Total);
            if (Unread != 0)       size += 1 + pb::CodedOutputStream.ComputeInt32Size(Unread);
            if (CanMoveInto)       size += 2;
            if (CanRemoveFrom)     size += 2;
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// Copies only the non-default values from other. Merging a folder whose Unread is 0 keeps
        /// this folder's current Unread, so this method cannot reset a count to zero.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(GrpcMailFolder other)
        {
            if (other == null) return;
            if (other.Id.Length != 0)    Id    = other.Id;
            if (other.Name.Length != 0)  Name  = other.Name;
            if (other.Role.Length != 0)  Role  = other.Role;
            // A negative count is not zero, so it is copied like any other value.
            if (other.Total != 0)        Total = other.Total;
            if (other.Unread != 0)       Unread = other.Unread;
            if (other.CanMoveInto)       CanMoveInto   = other.CanMoveInto;
            if (other.CanRemoveFrom)     CanRemoveFrom = other.CanRemoveFrom;
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) { input.ReadRawMessage(this); }

        /// <summary>
        /// Same tag loop as the account: each known tag overwrites its field, the end-group wire
        /// type stops the read, and everything else is kept as unknown data.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    case 10u: Id    = input.ReadString(); break;
                    case 18u: Name  = input.ReadString(); break;
                    case 26u: Role  = input.ReadString(); break;
                    // ReadInt32 reads a varint and keeps its low 32 bits, which is how the
                    // ten-byte form of a negative number turns back into the original int.
                    case 32u: Total = input.ReadInt32(); break;
                    case 40u: Unread = input.ReadInt32(); break;
                    case 48u: CanMoveInto   = input.ReadBool(); break;
                    case 56u: CanRemoveFrom = input.ReadBool(); break;
                    // An unknown tag is kept as it arrived, so InternalWriteTo can write it back
                    // out after the known fields.
                    default:  _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input); break;
                }
            }
        }
    }

    // ── GrpcMailAddress ───────────────────────────────────────────────────
    [global::System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
    public sealed class GrpcMailAddress : pb::IMessage<GrpcMailAddress>, pb::IBufferMessage
    {
        /// <summary>
        /// One new empty address per parse, as with the other two messages.
        /// </summary>
        private static readonly pb::MessageParser<GrpcMailAddress> _parser = new pb::MessageParser<GrpcMailAddress>(() => new GrpcMailAddress());
        private pb::UnknownFieldSet _unknownFields;

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::MessageParser<GrpcMailAddress> Parser { get { return _parser; } }

        /// <summary>
        /// Index 3 in the message list of MailMessagesReflection.Descriptor must be this address's
        /// entry.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public static pb::Reflection.MessageDescriptor Descriptor { get { return MailMessagesReflection.Descriptor.MessageTypes[3]; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        pb::Reflection.MessageDescriptor pb::IMessage.Descriptor { get { return Descriptor; } }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailAddress() { }

        /// <summary>
        /// Copies both strings and clones the unknown fields. The strings can be shared because
        /// they are immutable.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailAddress(GrpcMailAddress other) : this()
        {
            name_  = other.name_;
            email_ = other.email_;
            _unknownFields = pb::UnknownFieldSet.Clone(other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public GrpcMailAddress Clone() { return new GrpcMailAddress(this); }

        /// <summary>
        /// Name is field 1 (tag 10) and Email is field 2 (tag 18), both length-delimited strings.
        /// </summary>
        public const int NameFieldNumber  = 1;
        public const int EmailFieldNumber = 2;

        private string name_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Name
        {
            get { return name_; }
            set { name_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        private string email_ = "";
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public string Email
        {
            get { return email_; }
            set { email_ = pb::ProtoPreconditions.CheckNotNull(value, "value"); }
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override bool Equals(object other) { return Equals(other as GrpcMailAddress); }

        /// <summary>
        /// Compares Name and Email with ordinal string equality, so case matters: addresses that
        /// differ only in the case of the email are not equal.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public bool Equals(GrpcMailAddress other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(other, this)) return true;
            if (Name  != other.Name)  return false;
            if (Email != other.Email) return false;
            return Equals(_unknownFields, other._unknownFields);
        }

        /// <summary>
        /// Adds only the non-empty strings to the hash. An address with just an Email hashes to 1 ^
        /// Email.GetHashCode().
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override int GetHashCode()
        {
            int hash = 1;
            if (Name.Length  != 0) hash ^= Name.GetHashCode();
            if (Email.Length != 0) hash ^= Email.GetHashCode();
            if (_unknownFields != null) hash ^= _unknownFields.GetHashCode();
            return hash;
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public override string ToString() { return pb::JsonFormatter.ToDiagnosticString(this); }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void WriteTo(pb::CodedOutputStream output)
        {
            output.WriteRawMessage(this);
        }

        /// <summary>
        /// Writes Name, then Email, then the unknown fields. An address with both strings empty and
        /// no unknown fields encodes to zero bytes.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalWriteTo(ref pb::WriteContext output)
        {
            if (Name.Length != 0)  { output.WriteRawTag(10); output.WriteString(Name); }
            if (Email.Length != 0) { output.WriteRawTag(18); output.WriteString(Email); }
            if (_unknownFields != null) _unknownFields.WriteTo(ref output);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public int CalculateSize()
        {
            int size = 0;
            if (Name.Length != 0)  size += 1 + pb::CodedOutputStream.ComputeStringSize(Name);
            if (Email.Length != 0) size += 1 + pb::CodedOutputStream.ComputeStringSize(Email);
            if (_unknownFields != null) size += _unknownFields.CalculateSize();
            return size;
        }

        /// <summary>
        /// Copies a string from other only when it is non-empty. Merging an address with an empty
        /// Name keeps this address's Name, so a merge cannot blank either field.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(GrpcMailAddress other)
        {
            if (other == null) return;
            if (other.Name.Length  != 0) Name  = other.Name;
            if (other.Email.Length != 0) Email = other.Email;
            _unknownFields = pb::UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
        }

        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        public void MergeFrom(pb::CodedInputStream input) { input.ReadRawMessage(this); }

        /// <summary>
        /// Reads tags 10 and 18 into Name and Email and keeps any other tag as unknown data. When a
        /// tag is repeated the later value replaces the earlier one.
        /// </summary>
        [global::System.Diagnostics.DebuggerNonUserCode]
        [global::System.CodeDom.Compiler.GeneratedCode("protoc", null)]
        void pb::IBufferMessage.InternalMergeFrom(ref pb::ParseContext input)
        {
            uint tag;
            while ((tag = input.ReadTag()) != 0)
            {
                // End-group wire type: stops the read here so the caller can finish reading the
                // enclosing group.
                if ((tag & 7) == 4) return;
                switch (tag)
                {
                    case 10u: Name  = input.ReadString(); break;
                    case 18u: Email = input.ReadString(); break;
                    default:  _unknownFields = pb::UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input); break;
                }
            }
        }
    }
}
#pragma warning restore 1591, 0612, 3021, 8981
