/*
 * Builds the protobuf file descriptor for the mail service definition once per process and exposes
 * it through a static property. The static constructor turns an embedded Base64 blob into
 * descriptor bytes and links them with the mail messages descriptor they depend on.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelteLio.Grpc {
  /// <summary>Holder for reflection information generated from MailService.proto</summary>
  public static partial class MailServiceReflection {

    #region Descriptor
    /// <summary>
    /// Returns the descriptor built by the static constructor, which the runtime runs before this
    /// getter is first used.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only once, in the static constructor.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, before any member is used; if it throws, the class stays unusable for the rest of
    /// the process.
    /// </summary>
    static MailServiceReflection() {
      // The concatenated chunks form one Base64 string holding the serialized descriptor; a
      // malformed chunk throws a FormatException here.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChFNYWlsU2VydmljZS5wcm90bxIPdGFsYXJ5b25haS5ncnBjGhJNYWlsTWVz",
            "c2FnZXMucHJvdG8ywAYKD01haWxTZXJ2aWNlR3JwYxJjCgxMaXN0QWNjb3Vu",
            "dHMSKC50YWxhcnlvbmFpLmdycGMuR3JwY01haWxBY2NvdW50c1JlcXVlc3Qa",
            "KS50YWxhcnlvbmFpLmdycGMuR3JwY01haWxBY2NvdW50c1Jlc3BvbnNlEmAK",
            "C0xpc3RGb2xkZXJzEicudGFsYXJ5b25haS5ncnBjLkdycGNNYWlsRm9sZGVy",
            "c1JlcXVlc3QaKC50YWxhcnlvbmFpLmdycGMuR3JwY01haWxGb2xkZXJzUmVz",
            "cG9uc2USWQoGU2VhcmNoEiYudGFsYXJ5b25haS5ncnBjLkdycGNNYWlsU2Vh",
            "cmNoUmVxdWVzdBonLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTWFpbFNlYXJjaFJl",
            "c3BvbnNlElIKBFJlYWQSIy50YWxhcnlvbmFpLmdycGMuR3JwY01haWxJZHNS",
            "ZXF1ZXN0GiUudGFsYXJ5b25haS5ncnBjLkdycGNNYWlsUmVhZFJlc3BvbnNl",
            "ElkKBlRocmVhZBImLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTWFpbFRocmVhZFJl",
            "cXVlc3QaJy50YWxhcnlvbmFpLmdycGMuR3JwY01haWxUaHJlYWRSZXNwb25z",
            "ZRJYCgdIZWFkZXJzEiMudGFsYXJ5b25haS5ncnBjLkdycGNNYWlsSWRzUmVx",
            "dWVzdBooLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTWFpbEhlYWRlcnNSZXNwb25z",
            "ZRJUCgRNb3ZlEiMudGFsYXJ5b25haS5ncnBjLkdycGNNYWlsSWRzUmVxdWVz",
            "dBonLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTWFpbENoYW5nZVJlc3BvbnNlElYK",
            "BkRlbGV0ZRIjLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTWFpbElkc1JlcXVlc3Qa",
            "Jy50YWxhcnlvbmFpLmdycGMuR3JwY01haWxDaGFuZ2VSZXNwb25zZRJUCgRN",
            "YXJrEiMudGFsYXJ5b25haS5ncnBjLkdycGNNYWlsSWRzUmVxdWVzdBonLnRh",
            "bGFyeW9uYWkuZ3JwYy5HcnBjTWFpbENoYW5nZVJlc3BvbnNlQhKqAg9UYWxh",
            "cnlvbkFJLkdycGNiBnByb3RvMw=="));
      // Reading MailMessagesReflection.Descriptor initializes that class first; the null arguments
      // attach no CLR enums, extensions or message types at file level.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelteLio.Grpc.MailMessagesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion
  }
}

#endregion Designer generated code
