#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code
namespace WelteLio.Grpc {
  public static class McpMessagesReflection {
    private static Google.Protobuf.Reflection.FileDescriptor descriptor;

    public static Google.Protobuf.Reflection.FileDescriptor Descriptor {
      get { return descriptor; }
    }

    static McpMessagesReflection() {
      byte[] descriptorData = System.Convert.FromBase64String(
          string.Concat(
            "ChFNY3BNZXNzYWdlcy5wcm90bxIPdGFsYXJ5b25haS5ncnBjIt0BChNHcnBj",
            "Q2FsbFRvb2xSZXF1ZXN0Eg0KBXRva2VuGAEgASgJEhEKCXRvb2xfbmFtZRgC",
            "IAEoCRJGCglhcmd1bWVudHMYAyADKAsyMy50YWxhcnlvbmFpLmdycGMuR3Jw",
            "Y0NhbGxUb29sUmVxdWVzdC5Bcmd1bWVudHNFbnRyeRISCgp1c2VyX3Rva2Vu",
            "GAQgASgJEhYKDmFyZ3VtZW50c19qc29uGAUgASgJGjAKDkFyZ3VtZW50c0Vu",
            "dHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAEiTwoUR3JwY0Nh",
            "bGxUb29sUmVzcG9uc2USDgoGcmVzdWx0GAEgASgJEhAKCGlzX2Vycm9yGAIg",
            "ASgIEhUKDWVycm9yX21lc3NhZ2UYAyABKAkiPQoYR3JwY0xpc3RSZXNvdXJj",
            "ZXNSZXF1ZXN0Eg0KBXRva2VuGAEgASgJEhIKCnVzZXJfdG9rZW4YAiABKAki",
            "SQoXR3JwY1JlYWRSZXNvdXJjZVJlcXVlc3QSDQoFdG9rZW4YASABKAkSCwoD",
            "dXJpGAIgASgJEhIKCnVzZXJfdG9rZW4YAyABKAkidAoYR3JwY1JlYWRSZXNv",
            "dXJjZVJlc3BvbnNlEgsKA3VyaRgBIAEoCRIRCgltaW1lX3R5cGUYAiABKAkS",
            "DwoHY29udGVudBgDIAEoDBIQCghpc19lcnJvchgEIAEoCBIVCg1lcnJvcl9t",
            "ZXNzYWdlGAUgASgJIjkKFEdycGNMaXN0VG9vbHNSZXF1ZXN0Eg0KBXRva2Vu",
            "GAEgASgJEhIKCnVzZXJfdG9rZW4YAiABKAkiRQoMR3JwY1Rvb2xJbmZvEgwK",
            "BG5hbWUYASABKAkSEwoLZGVzY3JpcHRpb24YAiABKAkSEgoKcGFyYW1ldGVy",
            "cxgDIAMoCSJFChVHcnBjTGlzdFRvb2xzUmVzcG9uc2USLAoFdG9vbHMYASAD",
            "KAsyHS50YWxhcnlvbmFpLmdycGMuR3JwY1Rvb2xJbmZvIjsKFkdycGNMaXN0",
            "UHJvbXB0c1JlcXVlc3QSDQoFdG9rZW4YASABKAkSEgoKdXNlcl90b2tlbhgC",
            "IAEoCSJECg5HcnBjUHJvbXB0SW5mbxIMCgRuYW1lGAEgASgJEhMKC2Rlc2Ny",
            "aXB0aW9uGAIgASgJEg8KB2NvbnRlbnQYAyABKAkiSwoXR3JwY0xpc3RQcm9t",
            "cHRzUmVzcG9uc2USMAoHcHJvbXB0cxgBIAMoCzIfLnRhbGFyeW9uYWkuZ3Jw",
            "Yy5HcnBjUHJvbXB0SW5mbyJOChBHcnBjUmVzb3VyY2VJbmZvEgsKA3VyaRgB",
            "IAEoCRIMCgRuYW1lGAIgASgJEhEKCW1pbWVfdHlwZRgDIAEoCRIMCgRzaXpl",
            "GAQgASgDIhQKEkdycGNNY3BJbmZvUmVxdWVzdCJkChNHcnBjTWNwSW5mb1Jl",
            "c3BvbnNlEg4KBm1jcF9pZBgBIAEoCRIMCgRob3N0GAIgASgJEgwKBHBvcnQY",
            "AyABKAUSDwoHdmVyc2lvbhgEIAEoCRIQCghpc19yZWFkeRgFIAEoCEISqgIP",
            "VGFsYXJ5b25BSS5HcnBjYgZwcm90bzM="));
      descriptor = Google.Protobuf.Reflection.FileDescriptor.FromGeneratedCode(descriptorData,
          new Google.Protobuf.Reflection.FileDescriptor[] { },
          new Google.Protobuf.Reflection.GeneratedClrTypeInfo(null, null, new Google.Protobuf.Reflection.GeneratedClrTypeInfo[] {
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcCallToolRequest), GrpcCallToolRequest.Parser, new[]{ "Token", "ToolName", "Arguments", "UserToken", "ArgumentsJson" }, null, null, null, new Google.Protobuf.Reflection.GeneratedClrTypeInfo[] { null, }),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcCallToolResponse), GrpcCallToolResponse.Parser, new[]{ "Result", "IsError", "ErrorMessage" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcListResourcesRequest), GrpcListResourcesRequest.Parser, new[]{ "Token", "UserToken" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcReadResourceRequest), GrpcReadResourceRequest.Parser, new[]{ "Token", "Uri", "UserToken" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcReadResourceResponse), GrpcReadResourceResponse.Parser, new[]{ "Uri", "MimeType", "Content", "IsError", "ErrorMessage" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcListToolsRequest), GrpcListToolsRequest.Parser, new[]{ "Token", "UserToken" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcToolInfo), GrpcToolInfo.Parser, new[]{ "Name", "Description", "Parameters" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcListToolsResponse), GrpcListToolsResponse.Parser, new[]{ "Tools" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcListPromptsRequest), GrpcListPromptsRequest.Parser, new[]{ "Token", "UserToken" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcPromptInfo), GrpcPromptInfo.Parser, new[]{ "Name", "Description", "Content" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcListPromptsResponse), GrpcListPromptsResponse.Parser, new[]{ "Prompts" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcResourceInfo), GrpcResourceInfo.Parser, new[]{ "Uri", "Name", "MimeType", "Size" }, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcMcpInfoRequest), GrpcMcpInfoRequest.Parser, null, null, null, null, null),
            new Google.Protobuf.Reflection.GeneratedClrTypeInfo(typeof(GrpcMcpInfoResponse), GrpcMcpInfoResponse.Parser, new[]{ "McpId", "Host", "Port", "Version", "IsReady" }, null, null, null, null)
          }));
    }
  }

  [System.Diagnostics.DebuggerDisplay("{ToString(),nq}")]
  public sealed class GrpcCallToolRequest : Google.Protobuf.IMessage<GrpcCallToolRequest>, Google.Protobuf.IBufferMessage {
    private static readonly Google.Protobuf.MessageParser<GrpcCallToolRequest> _parser = new Google.Protobuf.MessageParser<GrpcCallToolRequest>(() => new GrpcCallToolRequest());
    private Google.Protobuf.UnknownFieldSet _unknownFields;

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.MessageParser<GrpcCallToolRequest> Parser { get { return _parser; } }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public static Google.Protobuf.Reflection.MessageDescriptor Descriptor {
      get { return McpMessagesReflection.Descriptor.MessageTypes[0]; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    Google.Protobuf.Reflection.MessageDescriptor Google.Protobuf.IMessage.Descriptor {
      get { return Descriptor; }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GrpcCallToolRequest() {
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GrpcCallToolRequest(GrpcCallToolRequest other) : this() {
      token_ = other.token_;
      toolName_ = other.toolName_;
      arguments_ = other.arguments_.Clone();
      userToken_ = other.userToken_;
      argumentsJson_ = other.argumentsJson_;
      _unknownFields = Google.Protobuf.UnknownFieldSet.Clone(other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public GrpcCallToolRequest Clone() {
      return new GrpcCallToolRequest(this);
    }

    public const int TokenFieldNumber = 1;
    private string token_ = "";
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string Token {
      get { return token_; }
      set {
        token_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ToolNameFieldNumber = 2;
    private string toolName_ = "";
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ToolName {
      get { return toolName_; }
      set {
        toolName_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ArgumentsFieldNumber = 3;
    private static readonly Google.Protobuf.Collections.MapField<string, string>.Codec _map_arguments_codec
        = new Google.Protobuf.Collections.MapField<string, string>.Codec(Google.Protobuf.FieldCodec.ForString(10), Google.Protobuf.FieldCodec.ForString(18), 26);
    private readonly Google.Protobuf.Collections.MapField<string, string> arguments_ = new Google.Protobuf.Collections.MapField<string, string>();
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public Google.Protobuf.Collections.MapField<string, string> Arguments {
      get { return arguments_; }
    }

    public const int UserTokenFieldNumber = 4;
    private string userToken_ = "";
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string UserToken {
      get { return userToken_; }
      set {
        userToken_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    public const int ArgumentsJsonFieldNumber = 5;
    private string argumentsJson_ = "";
    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public string ArgumentsJson {
      get { return argumentsJson_; }
      set {
        argumentsJson_ = Google.Protobuf.ProtoPreconditions.CheckNotNull(value, "value");
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override bool Equals(object other) {
      return Equals(other as GrpcCallToolRequest);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public bool Equals(GrpcCallToolRequest other) {
      if (ReferenceEquals(other, null)) {
        return false;
      }
      if (ReferenceEquals(other, this)) {
        return true;
      }
      if (Token != other.Token) return false;
      if (ToolName != other.ToolName) return false;
      if (!Arguments.Equals(other.Arguments)) return false;
      if (UserToken != other.UserToken) return false;
      if (ArgumentsJson != other.ArgumentsJson) return false;
      return Equals(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override int GetHashCode() {
      int hash = 1;
      if (Token.Length != 0) hash ^= Token.GetHashCode();
      if (ToolName.Length != 0) hash ^= ToolName.GetHashCode();
      hash ^= Arguments.GetHashCode();
      if (UserToken.Length != 0) hash ^= UserToken.GetHashCode();
      if (ArgumentsJson.Length != 0) hash ^= ArgumentsJson.GetHashCode();
      if (_unknownFields != null) {
        hash ^= _unknownFields.GetHashCode();
      }
      return hash;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public override string ToString() {
      return Google.Protobuf.JsonFormatter.ToDiagnosticString(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void WriteTo(Google.Protobuf.CodedOutputStream output) {
      output.WriteRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalWriteTo(ref Google.Protobuf.WriteContext output) {
      if (Token.Length != 0) {
        output.WriteRawTag(10);
        output.WriteString(Token);
      }
      if (ToolName.Length != 0) {
        output.WriteRawTag(18);
        output.WriteString(ToolName);
      }
      arguments_.WriteTo(ref output, _map_arguments_codec);
      if (UserToken.Length != 0) {
        output.WriteRawTag(34);
        output.WriteString(UserToken);
      }
      if (ArgumentsJson.Length != 0) {
        output.WriteRawTag(42);
        output.WriteString(ArgumentsJson);
      }
      if (_unknownFields != null) {
        _unknownFields.WriteTo(ref output);
      }
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public int CalculateSize() {
      int size = 0;
      if (Token.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(Token);
      }
      if (ToolName.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(ToolName);
      }
      size += arguments_.CalculateSize(_map_arguments_codec);
      if (UserToken.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(UserToken);
      }
      if (ArgumentsJson.Length != 0) {
        size += 1 + Google.Protobuf.CodedOutputStream.ComputeStringSize(ArgumentsJson);
      }
      if (_unknownFields != null) {
        size += _unknownFields.CalculateSize();
      }
      return size;
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(GrpcCallToolRequest other) {
      if (other == null) {
        return;
      }
      if (other.Token.Length != 0) {
        Token = other.Token;
      }
      if (other.ToolName.Length != 0) {
        ToolName = other.ToolName;
      }
      arguments_.MergeFrom(other.arguments_);
      if (other.UserToken.Length != 0) {
        UserToken = other.UserToken;
      }
      if (other.ArgumentsJson.Length != 0) {
        ArgumentsJson = other.ArgumentsJson;
      }
      _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFrom(_unknownFields, other._unknownFields);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    public void MergeFrom(Google.Protobuf.CodedInputStream input) {
      input.ReadRawMessage(this);
    }

    [System.Diagnostics.DebuggerNonUserCode]
    [System.CodeDom.Compiler.GeneratedCode("protoc", null)]
    void Google.Protobuf.IBufferMessage.InternalMergeFrom(ref Google.Protobuf.ParseContext input) {
      uint tag;
      while ((tag = input.ReadTag()) != 0) {
        if ((tag & 7) == 4) {
          return;
        }
        switch(tag) {
          default:
            _unknownFields = Google.Protobuf.UnknownFieldSet.MergeFieldFrom(_unknownFields, ref input);
            break;
          case 10: {
            Token = input.ReadString();
            break;
          }
          case 18: {
            ToolName = input.ReadString();
            break;
          }
          case 26: {
            arguments_.AddEntriesFrom(ref input, _map_arguments_codec);
            break;
          }
          case 34: {
            UserToken = input.ReadString();
            break;
          }
          case 42: {
            ArgumentsJson = input.ReadString();
            break;
          }
        }
      }
    }
  }
}
#endregion Designer generated code
