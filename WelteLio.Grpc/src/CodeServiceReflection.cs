/*
 * Builds the protobuf file descriptor for CodeService.proto once, when the class is first used,
 * and exposes it through Descriptor. The static constructor decodes an embedded base64 string into
 * serialized descriptor bytes. It then passes those bytes, together with the descriptor from
 * CodeMessagesReflection, to FileDescriptor.FromGeneratedCode. Because that dependency is read
 * during construction, CodeMessagesReflection's own initializer runs first.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;

namespace WelteLio.Grpc {

  /// <summary>Holder for reflection information generated from CodeService.proto</summary>
  public static partial class CodeServiceReflection {

    #region Descriptor
    /// <summary>File descriptor for CodeService.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Needs no null check, because the runtime runs the static constructor before this getter
      // can execute.
      get { return descriptor; }
    }
    /// <summary>
    /// Assigned only in the static constructor and never changed afterwards, so every caller sees
    /// the same descriptor instance.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this once, thread-safely, before any static member is used. If decoding or
    /// building throws here, this access and every later one fail with TypeInitializationException.
    /// </summary>
    static CodeServiceReflection() {
      // The chunks are concatenated before decoding, so a chunk boundary can fall anywhere.
      // Editing any chunk by hand can make FromBase64String throw FormatException or yield bytes
      // that no longer parse as a descriptor.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChFDb2RlU2VydmljZS5wcm90bxIPdGFsYXJ5b25haS5ncnBjGhJDb2RlTWVz",
            "c2FnZXMucHJvdG8y8AwKD0NvZGVTZXJ2aWNlR3JwYxJ4ChNJbml0aWFsaXpl",
            "V29ya3NwYWNlEi8udGFsYXJ5b25haS5ncnBjLkdycGNJbml0aWFsaXplV29y",
            "a3NwYWNlUmVxdWVzdBowLnRhbGFyeW9uYWkuZ3JwYy5HcnBjSW5pdGlhbGl6",
            "ZVdvcmtzcGFjZVJlc3BvbnNlEmwKD1N0b3JlUmVwb1NlY3JldBIrLnRhbGFy",
            "eW9uYWkuZ3JwYy5HcnBjU3RvcmVSZXBvU2VjcmV0UmVxdWVzdBosLnRhbGFy",
            "eW9uYWkuZ3JwYy5HcnBjU3RvcmVSZXBvU2VjcmV0UmVzcG9uc2USgQEKFkFz",
            "c2lnblJlcG9zaXRvcnlTZWNyZXQSMi50YWxhcnlvbmFpLmdycGMuR3JwY0Fz",
            "c2lnblJlcG9zaXRvcnlTZWNyZXRSZXF1ZXN0GjMudGFsYXJ5b25haS5ncnBj",
            "LkdycGNBc3NpZ25SZXBvc2l0b3J5U2VjcmV0UmVzcG9uc2USYwoMRGVsZXRl",
            "U2VjcmV0EigudGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVTZWNyZXRSZXF1",
            "ZXN0GikudGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVTZWNyZXRSZXNwb25z",
            "ZRJ4ChNQdXNoV29ya3NwYWNlQnJhbmNoEi8udGFsYXJ5b25haS5ncnBjLkdy",
            "cGNQdXNoV29ya3NwYWNlQnJhbmNoUmVxdWVzdBowLnRhbGFyeW9uYWkuZ3Jw",
            "Yy5HcnBjUHVzaFdvcmtzcGFjZUJyYW5jaFJlc3BvbnNlEnUKEkxpc3RTYW5k",
            "Ym94Rmxhdm9ycxIuLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTGlzdFNhbmRib3hG",
            "bGF2b3JzUmVxdWVzdBovLnRhbGFyeW9uYWkuZ3JwYy5HcnBjTGlzdFNhbmRi",
            "b3hGbGF2b3JzUmVzcG9uc2UShAEKF0dldFdvcmtzcGFjZUltYWdlU3RhdHVz",
            "EjMudGFsYXJ5b25haS5ncnBjLkdycGNHZXRXb3Jrc3BhY2VJbWFnZVN0YXR1",
            "c1JlcXVlc3QaNC50YWxhcnlvbmFpLmdycGMuR3JwY0dldFdvcmtzcGFjZUlt",
            "YWdlU3RhdHVzUmVzcG9uc2USgQEKFkxpc3RXb3Jrc3BhY2VTbmFwc2hvdHMS",
            "Mi50YWxhcnlvbmFpLmdycGMuR3JwY0xpc3RXb3Jrc3BhY2VTbmFwc2hvdHNS",
            "ZXF1ZXN0GjMudGFsYXJ5b25haS5ncnBjLkdycGNMaXN0V29ya3NwYWNlU25h",
            "cHNob3RzUmVzcG9uc2UShAEKF0NyZWF0ZVdvcmtzcGFjZVNuYXBzaG90EjMu",
            "dGFsYXJ5b25haS5ncnBjLkdycGNDcmVhdGVXb3Jrc3BhY2VTbmFwc2hvdFJl",
            "cXVlc3QaNC50YWxhcnlvbmFpLmdycGMuR3JwY0NyZWF0ZVdvcmtzcGFjZVNu",
            "YXBzaG90UmVzcG9uc2UShwEKGFJlc3RvcmVXb3Jrc3BhY2VTbmFwc2hvdBI0",
            "LnRhbGFyeW9uYWkuZ3JwYy5HcnBjUmVzdG9yZVdvcmtzcGFjZVNuYXBzaG90",
            "UmVxdWVzdBo1LnRhbGFyeW9uYWkuZ3JwYy5HcnBjUmVzdG9yZVdvcmtzcGFj",
            "ZVNuYXBzaG90UmVzcG9uc2UShAEKF0RlbGV0ZVdvcmtzcGFjZVNuYXBzaG90",
            "EjMudGFsYXJ5b25haS5ncnBjLkdycGNEZWxldGVXb3Jrc3BhY2VTbmFwc2hv",
            "dFJlcXVlc3QaNC50YWxhcnlvbmFpLmdycGMuR3JwY0RlbGV0ZVdvcmtzcGFj",
            "ZVNuYXBzaG90UmVzcG9uc2USeAoTQnVpbGRXb3Jrc3BhY2VJbWFnZRIvLnRh",
            "bGFyeW9uYWkuZ3JwYy5HcnBjQnVpbGRXb3Jrc3BhY2VJbWFnZVJlcXVlc3Qa",
            "Li50YWxhcnlvbmFpLmdycGMuR3JwY0J1aWxkV29ya3NwYWNlSW1hZ2VPdXRw",
            "dXQwARJ+ChVFeGVjdXRlV29ya3NwYWNlU2hlbGwSMS50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY0V4ZWN1dGVXb3Jrc3BhY2VTaGVsbFJlcXVlc3QaMC50YWxhcnlv",
            "bmFpLmdycGMuR3JwY0V4ZWN1dGVXb3Jrc3BhY2VTaGVsbE91dHB1dDABQhKq",
            "Ag9UYWxhcnlvbkFJLkdycGNiBnByb3RvMw=="));
      // The dependency array has to supply the descriptors for the file's imports. The all-null
      // GeneratedClrTypeInfo registers no enum, extension or message CLR types for this file.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::WelteLio.Grpc.CodeMessagesReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(null, null, null));
    }
    #endregion

  }
}
#endregion
