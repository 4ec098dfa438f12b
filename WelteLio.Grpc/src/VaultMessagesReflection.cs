/*
 * Builds the protobuf file descriptor for the vault message types once and exposes it through a
 * static property. The static constructor turns an embedded base64 string into serialized
 * descriptor bytes. It then passes those bytes to FileDescriptor.FromGeneratedCode together with a
 * table that pairs each message with its CLR class, parser and property names. The generated
 * message classes read their descriptors from this one, so the table order has to follow the
 * message order inside the serialized bytes.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pbr = global::Google.Protobuf.Reflection;
namespace WelteLio.Grpc {

  /// <summary>
  /// Static and stateless apart from the cached descriptor, so every caller shares the single
  /// instance built by the static constructor.
  /// </summary>
  public static class VaultMessagesReflection {

    #region Descriptor
    /// <summary>
    /// The CLR runs the static constructor before the first read, so this getter never sees the
    /// field unset. If building the descriptor failed, access throws TypeInitializationException
    /// instead.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor and never reassigned, so the same descriptor object
    /// is returned on every call.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs this constructor at most once, in a thread-safe way, on first use of the
    /// class. Concurrent first reads therefore cannot build two descriptors.
    /// </summary>
    static VaultMessagesReflection() {
      // The string pieces are joined back into one base64 text before decoding, because the split
      // only keeps each source line short. A malformed piece makes FromBase64String throw
      // FormatException, which surfaces as a type initialization failure.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChNWYXVsdE1lc3NhZ2VzLnByb3RvEg90YWxhcnlvbmFpLmdycGMi2wEKF0dy",
            "cGNWYXVsdFNlY3JldE1ldGFkYXRhEgwKBHBhdGgYASABKAkSSAoIbWV0YWRh",
            "dGEYAiADKAsyNi50YWxhcnlvbmFpLmdycGMuR3JwY1ZhdWx0U2VjcmV0TWV0",
            "YWRhdGEuTWV0YWRhdGFFbnRyeRIPCgd2ZXJzaW9uGAMgASgDEhIKCmNyZWF0",
            "ZWRfYXQYBCABKAkSEgoKdXBkYXRlZF9hdBgFIAEoCRovCg1NZXRhZGF0YUVu",
            "dHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAEiLQodR3JwY0dl",
            "dEVjb3N5c3RlbVNlY3JldFJlcXVlc3QSDAoEcGF0aBgBIAEoCSJ6Ch5HcnBj",
            "R2V0RWNvc3lzdGVtU2VjcmV0UmVzcG9uc2USDQoFZm91bmQYASABKAgSDQoF",
            "dmFsdWUYAiABKAkSOgoIbWV0YWRhdGEYAyABKAsyKC50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY1ZhdWx0U2VjcmV0TWV0YWRhdGEivQEKHUdycGNQdXRFY29zeXN0",
            "ZW1TZWNyZXRSZXF1ZXN0EgwKBHBhdGgYASABKAkSDQoFdmFsdWUYAiABKAkS",
            "TgoIbWV0YWRhdGEYAyADKAsyPC50YWxhcnlvbmFpLmdycGMuR3JwY1B1dEVj",
            "b3N5c3RlbVNlY3JldFJlcXVlc3QuTWV0YWRhdGFFbnRyeRovCg1NZXRhZGF0",
            "YUVudHJ5EgsKA2tleRgBIAEoCRINCgV2YWx1ZRgCIAEoCToCOAEiPQoeR3Jw",
            "Y1B1dEVjb3N5c3RlbVNlY3JldFJlc3BvbnNlEgoKAm9rGAEgASgIEg8KB3Zl",
            "cnNpb24YAiABKAMiMAogR3JwY0RlbGV0ZUVjb3N5c3RlbVNlY3JldFJlcXVl",
            "c3QSDAoEcGF0aBgBIAEoCSI0CiFHcnBjRGVsZXRlRWNvc3lzdGVtU2VjcmV0",
            "UmVzcG9uc2USDwoHZGVsZXRlZBgBIAEoCCIxCh9HcnBjTGlzdEVjb3N5c3Rl",
            "bVNlY3JldHNSZXF1ZXN0Eg4KBnByZWZpeBgBIAEoCSJdCiBHcnBjTGlzdEVj",
            "b3N5c3RlbVNlY3JldHNSZXNwb25zZRI5CgdzZWNyZXRzGAEgAygLMigudGFs",
            "YXJ5b25haS5ncnBjLkdycGNWYXVsdFNlY3JldE1ldGFkYXRhIjUKGEdycGNH",
            "ZXRVc2VyU2VjcmV0UmVxdWVzdBILCgN1aWQYASABKAkSDAoEcGF0aBgCIAEo",
            "CSJ1ChlHcnBjR2V0VXNlclNlY3JldFJlc3BvbnNlEg0KBWZvdW5kGAEgASgI",
            "Eg0KBXZhbHVlGAIgASgJEjoKCG1ldGFkYXRhGAMgASgLMigudGFsYXJ5b25h",
            "aS5ncnBjLkdycGNWYXVsdFNlY3JldE1ldGFkYXRhIsABChhHcnBjUHV0VXNl",
            "clNlY3JldFJlcXVlc3QSCwoDdWlkGAEgASgJEgwKBHBhdGgYAiABKAkSDQoF",
            "dmFsdWUYAyABKAkSSQoIbWV0YWRhdGEYBCADKAsyNy50YWxhcnlvbmFpLmdy",
            "cGMuR3JwY1B1dFVzZXJTZWNyZXRSZXF1ZXN0Lk1ldGFkYXRhRW50cnkaLwoN",
            "TWV0YWRhdGFFbnRyeRILCgNrZXkYASABKAkSDQoFdmFsdWUYAiABKAk6AjgB",
            "IjgKGUdycGNQdXRVc2VyU2VjcmV0UmVzcG9uc2USCgoCb2sYASABKAgSDwoH",
            "dmVyc2lvbhgCIAEoAyI4ChtHcnBjRGVsZXRlVXNlclNlY3JldFJlcXVlc3QS",
            "CwoDdWlkGAEgASgJEgwKBHBhdGgYAiABKAkiLwocR3JwY0RlbGV0ZVVzZXJT",
            "ZWNyZXRSZXNwb25zZRIPCgdkZWxldGVkGAEgASgIIjkKGkdycGNMaXN0VXNl",
            "clNlY3JldHNSZXF1ZXN0EgsKA3VpZBgBIAEoCRIOCgZwcmVmaXgYAiABKAki",
            "WAobR3JwY0xpc3RVc2VyU2VjcmV0c1Jlc3BvbnNlEjkKB3NlY3JldHMYASAD",
            "KAsyKC50YWxhcnlvbmFpLmdycGMuR3JwY1ZhdWx0U2VjcmV0TWV0YWRhdGEi",
            "GAoWR3JwY1N5bmNLZXlSaW5nUmVxdWVzdCI1Cg9HcnBjS2V5UmluZ0ZpbGUS",
            "EQoJZmlsZV9uYW1lGAEgASgJEg8KB2NvbnRlbnQYAiABKAwiSgoXR3JwY1N5",
            "bmNLZXlSaW5nUmVzcG9uc2USLwoFZmlsZXMYASADKAsyIC50YWxhcnlvbmFp",
            "LmdycGMuR3JwY0tleVJpbmdGaWxlQhKqAg9UYWxhcnlvbkFJLkdycGNiBnBy",
            "b3RvMw=="));
      // The empty array declares that this descriptor depends on no other proto files. The outer
      // GeneratedClrTypeInfo has a null type and parser because it stands for the file rather than
      // a message. Each inner entry gives the CLR type, its parser and its property names, which
      // are matched to fields by position. Reordering an entry or a name would bind reflection to
      // the wrong field. Three entries carry a one-element nested array holding null:
      // GrpcVaultSecretMetadata, GrpcPutEcosystemSecretRequest and GrpcPutUserSecretRequest. That
      // null marks one nested message with no CLR class of its own. GrpcSyncKeyRingRequest passes
      // null for its names, so it is a message without fields.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(GrpcVaultSecretMetadata), GrpcVaultSecretMetadata.Parser, new[]{ "Path", "Metadata", "Version", "CreatedAt", "UpdatedAt" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcGetEcosystemSecretRequest), GrpcGetEcosystemSecretRequest.Parser, new[]{ "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcGetEcosystemSecretResponse), GrpcGetEcosystemSecretResponse.Parser, new[]{ "Found", "Value", "Metadata" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcPutEcosystemSecretRequest), GrpcPutEcosystemSecretRequest.Parser, new[]{ "Path", "Value", "Metadata" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcPutEcosystemSecretResponse), GrpcPutEcosystemSecretResponse.Parser, new[]{ "Ok", "Version" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcDeleteEcosystemSecretRequest), GrpcDeleteEcosystemSecretRequest.Parser, new[]{ "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcDeleteEcosystemSecretResponse), GrpcDeleteEcosystemSecretResponse.Parser, new[]{ "Deleted" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcListEcosystemSecretsRequest), GrpcListEcosystemSecretsRequest.Parser, new[]{ "Prefix" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcListEcosystemSecretsResponse), GrpcListEcosystemSecretsResponse.Parser, new[]{ "Secrets" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcGetUserSecretRequest), GrpcGetUserSecretRequest.Parser, new[]{ "Uid", "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcGetUserSecretResponse), GrpcGetUserSecretResponse.Parser, new[]{ "Found", "Value", "Metadata" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcPutUserSecretRequest), GrpcPutUserSecretRequest.Parser, new[]{ "Uid", "Path", "Value", "Metadata" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcPutUserSecretResponse), GrpcPutUserSecretResponse.Parser, new[]{ "Ok", "Version" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcDeleteUserSecretRequest), GrpcDeleteUserSecretRequest.Parser, new[]{ "Uid", "Path" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcDeleteUserSecretResponse), GrpcDeleteUserSecretResponse.Parser, new[]{ "Deleted" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcListUserSecretsRequest), GrpcListUserSecretsRequest.Parser, new[]{ "Uid", "Prefix" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcListUserSecretsResponse), GrpcListUserSecretsResponse.Parser, new[]{ "Secrets" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcSyncKeyRingRequest), GrpcSyncKeyRingRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcKeyRingFile), GrpcKeyRingFile.Parser, new[]{ "FileName", "Content" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(GrpcSyncKeyRingResponse), GrpcSyncKeyRingResponse.Parser, new[]{ "Files" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
