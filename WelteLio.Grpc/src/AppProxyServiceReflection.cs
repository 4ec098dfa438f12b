/*
 * Builds and caches the protobuf file descriptor for AppProxyService.proto by decoding embedded
 * base64 bytes and linking them to the descriptors of two dependency files. The work happens once,
 * in the static constructor, and the Descriptor property returns the cached result.
 */
#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;

namespace WelteLio.Grpc {
  /// <summary>Holder for reflection information generated from AppProxyService.proto</summary>
  public static partial class AppProxyServiceReflection {

    #region Descriptor
    /// <summary>File descriptor for AppProxyService.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // The static constructor runs before this getter's first use, so callers get the built
      // descriptor.
      get { return descriptor; }
    }
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once per app domain, which makes the descriptor a shared singleton.
    /// </summary>
    static AppProxyServiceReflection() {
      // The chunks are joined before decoding, so their order must be kept.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChVBcHBQcm94eVNlcnZpY2UucHJvdG8SD3RhbGFyeW9uYWkuZ3JwYxoUQ29t",
            "bW9uTWVzc2FnZXMucHJvdG8aFkFwcFByb3h5TWVzc2FnZXMucHJvdG8ykwQK",
            "E0FwcFByb3h5U2VydmljZUdycGMSZAoRRXhlY3V0ZUFwaVJlcXVlc3QSJi50",
            "YWxhcnlvbmFpLmdycGMuR3JwY0FwaVJlcXVlc3RSZXF1ZXN0GiUudGFsYXJ5",
            "b25haS5ncnBjLkdycGNBcGlSZXNwb25zZUNodW5rMAESagoNVmFsaWRhdGVU",
            "b2tlbhIrLnRhbGFyeW9uYWkuZ3JwYy5HcnBjVG9rZW5WYWxpZGF0aW9uUmVx",
            "dWVzdBosLnRhbGFyeW9uYWkuZ3JwYy5HcnBjVG9rZW5WYWxpZGF0aW9uUmVz",
            "cG9uc2USZgoPR2V0QXBwUHJveHlJbmZvEigudGFsYXJ5b25haS5ncnBjLkdy",
            "cGNBcHBQcm94eUluZm9SZXF1ZXN0GikudGFsYXJ5b25haS5ncnBjLkdycGNB",
            "cHBQcm94eUluZm9SZXNwb25zZRJpCg5DaGVja0FwaUFjY2VzcxIqLnRhbGFy",
            "eW9uYWkuZ3JwYy5HcnBjQXBpQWNjZXNzQ2hlY2tSZXF1ZXN0GisudGFsYXJ5",
            "b25haS5ncnBjLkdycGNBcGlBY2Nlc3NDaGVja1Jlc3BvbnNlElcKCkdldEFw",
            "aURvY3MSIy50YWxhcnlvbmFpLmdycGMuR3JwY0FwaURvY3NSZXF1ZXN0GiQu",
            "dGFsYXJ5b25haS5ncnBjLkdycGNBcGlEb2NzUmVzcG9uc2VCEqoCD1RhbGFy",
            "eW9uQUkuR3JwY2IGcHJvdG8z"));
      // Reading the dependency descriptors runs their static constructors first; the null
      // arguments map no CLR message or enum types.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelteLio.Grpc.CommonMessagesReflection.Descriptor, global::WelteLio.Grpc.AppProxyMessagesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion

  }
}

#endregion Designer generated code
