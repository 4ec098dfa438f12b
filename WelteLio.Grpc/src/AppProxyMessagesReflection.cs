#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelteLio.Grpc {

  /// <summary>Holder for reflection information generated from AppProxyMessages.proto</summary>
  public static class AppProxyMessagesReflection {
    #region Descriptor
    /// <summary>File descriptor for AppProxyMessages.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the field set by the static constructor, which the runtime runs before this
      // getter's first use, so callers see a built descriptor or a TypeInitializationException.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only once, inside the static constructor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this at most once, under its own type-initialization lock, so concurrent
    /// first callers of Descriptor all wait for the same build.
    /// </summary>
    static AppProxyMessagesReflection() {
      // The fragments are concatenated into one base64 string before decoding; a malformed string
      // makes FromBase64String throw FormatException, which leaves the whole class unusable for
      // the rest of the process.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChZBcHBQcm94eU1lc3NhZ2VzLnByb3RvEg90YWxhcnlvbmFpLmdycGMinAMK",
            "FUdycGNBcGlSZXF1ZXN0UmVxdWVzdBINCgV0b2tlbhgBIAEoCRILCgNhcHAY",
            "AiABKAkSEAoIZW5kcG9pbnQYAyABKAkSDgoGbWV0aG9kGAQgASgJEgwKBGJv",
            "ZHkYBSABKAkSRAoHaGVhZGVycxgGIAMoCzIzLnRhbGFyeW9uYWkuZ3JwYy5H",
            "cnBjQXBpUmVxdWVzdFJlcXVlc3QuSGVhZGVyc0VudHJ5Ek0KDHF1ZXJ5X3Bh",
            "cmFtcxgHIAMoCzI3LnRhbGFyeW9uYWkuZ3JwYy5HcnBjQXBpUmVxdWVzdFJl",
            "cXVlc3QuUXVlcnlQYXJhbXNFbnRyeRIOCgZhY2Nlc3MYCCABKAkSEgoKdXNl",
            "cl90b2tlbhgJIAEoCRIaChJtYXhfcmVzcG9uc2VfYnl0ZXMYCiABKAMaLgoM",
            "SGVhZGVyc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAEa",
            "MgoQUXVlcnlQYXJhbXNFbnRyeRILCgNrZXkYASABKAkSDQoFdmFsdWUYAiAB",
            "KAk6AjgBIhkKF0dycGNBcHBQcm94eUluZm9SZXF1ZXN0IqQBChhHcnBjQXBw",
            "UHJveHlJbmZvUmVzcG9uc2USEAoIcHJveHlfaWQYASABKAkSDAoEaG9zdBgC",
            "IAEoCRIMCgRwb3J0GAMgASgFEhQKDGNhcGFiaWxpdGllcxgEIAMoCRIPCgd2",
            "ZXJzaW9uGAUgASgJEhAKCGlzX3JlYWR5GAYgASgIEgsKA2FwcBgHIAEoCRIU",
            "CgxhcGlfZW5kcG9pbnQYCCABKAki1QEKFEdycGNBcGlSZXNwb25zZUNodW5r",
            "EgwKBGRhdGEYASABKAkSEAoIaXNfZXJyb3IYAiABKAgSEwoLaXNfY29tcGxl",
            "dGUYAyABKAgSEwoLc3RhdHVzX2NvZGUYBCABKAUSQwoHaGVhZGVycxgFIAMo",
            "CzIyLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQXBpUmVzcG9uc2VDaHVuay5IZWFk",
            "ZXJzRW50cnkaLgoMSGVhZGVyc0VudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1",
            "ZRgCIAEoCToCOAEiTQoZR3JwY0FwaUFjY2Vzc0NoZWNrUmVxdWVzdBIOCgZh",
            "Y2Nlc3MYASABKAkSDgoGbWV0aG9kGAIgASgJEhAKCGVuZHBvaW50GAMgASgJ",
            "Ij0KGkdycGNBcGlBY2Nlc3NDaGVja1Jlc3BvbnNlEg8KB2FsbG93ZWQYASAB",
            "KAgSDgoGcmVhc29uGAIgASgJIhQKEkdycGNBcGlEb2NzUmVxdWVzdCI6ChNH",
            "cnBjQXBpRG9jc1Jlc3BvbnNlEhAKCGhhc19kb2NzGAEgASgIEhEKCWRvY3Nf",
            "anNvbhgCIAEoCUISqgIPVGFsYXJ5b25BSS5HcnBjYgZwcm90bzM="));
      // The empty dependency array means the descriptor imports no other proto files, and the two
      // nulls mean it has no file-level enums or extensions. Each nested entry must follow the
      // message order inside the descriptor bytes, and each name array must follow field order.
      // The null slots stand for map-entry types with no CLR class: two for the Headers and
      // QueryParams maps of GrpcApiRequestRequest, and one for the Headers map of
      // GrpcApiResponseChunk.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcApiRequestRequest), global::WelteLio.Grpc.GrpcApiRequestRequest.Parser, new[]{ "Token", "App", "Endpoint", "Method", "Body", "Headers", "QueryParams", "Access", "UserToken", "MaxResponseBytes" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAppProxyInfoRequest), global::WelteLio.Grpc.GrpcAppProxyInfoRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAppProxyInfoResponse), global::WelteLio.Grpc.GrpcAppProxyInfoResponse.Parser, new[]{ "ProxyId", "Host", "Port", "Capabilities", "Version", "IsReady", "App", "ApiEndpoint" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcApiResponseChunk), global::WelteLio.Grpc.GrpcApiResponseChunk.Parser, new[]{ "Data", "IsError", "IsComplete", "StatusCode", "Headers" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcApiAccessCheckRequest), global::WelteLio.Grpc.GrpcApiAccessCheckRequest.Parser, new[]{ "Access", "Method", "Endpoint" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcApiAccessCheckResponse), global::WelteLio.Grpc.GrpcApiAccessCheckResponse.Parser, new[]{ "Allowed", "Reason" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcApiDocsRequest), global::WelteLio.Grpc.GrpcApiDocsRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcApiDocsResponse), global::WelteLio.Grpc.GrpcApiDocsResponse.Parser, new[]{ "HasDocs", "DocsJson" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
