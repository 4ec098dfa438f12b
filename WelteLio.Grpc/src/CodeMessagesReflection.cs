#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelteLio.Grpc {
#region Messages
/// <summary>Holder for reflection information generated from CodeMessages.proto</summary>
public static class CodeMessagesReflection {

	#region Descriptor
	/// <summary>File descriptor for CodeMessages.proto</summary>
	public static pbr::FileDescriptor Descriptor {
		// Reading this property is what first triggers the static constructor. The CLR runs that
		// constructor once and makes other threads wait for it, so every caller gets the same
		// fully built instance. If construction throws, each later access raises
		// TypeInitializationException instead of returning null.
		get { return descriptor; }
	}
	/// <summary>
	/// The static constructor assigns this field exactly once, and nothing else writes it. Message
	/// classes in the namespace can look up their own MessageDescriptor through it by index. The
	/// order of its message types therefore has to stay in step with the type list passed in below.
	/// </summary>
	private static pbr::FileDescriptor descriptor;

	/// <summary>
	/// The constructor does the decoding eagerly, so a corrupt descriptor fails on first touch of
	/// the class, not later during a parse. The class is static, so this runs at most once per
	/// application domain. Anything placed here that throws makes the whole class unusable for the
	/// rest of the process.
	/// </summary>
	static CodeMessagesReflection() {
		// The chunks are joined in array order before decoding, because Base64 only decodes
		// correctly as one continuous text. Changing, dropping or reordering any chunk breaks the
		// descriptor bytes, so FromGeneratedCode throws on load. The field and message names
		// inside these bytes must agree with the CLR types and property names listed below.
		// Keeping the array literal split this way keeps each source line short without changing
		// the joined value.
		string[] descriptorData = new string[] {
			"ChJDb2RlTWVzc2FnZXMucHJvdG8SD3RhbGFyeW9uYWkuZ3JwYyJFCh5HcnBj",
			"SW5pdGlhbGl6ZVdvcmtzcGFjZVJlcXVlc3QSDQoFdG9rZW4YASABKAkSFAoM",
			"d29ya3NwYWNlX2lkGGUgASgJIkgKH0dycGNJbml0aWFsaXplV29ya3NwYWNl",
			"UmVzcG9uc2USEwoLaW5zdHJ1Y3Rpb24YASABKAkSEAoId2FybmluZ3MYAiAD",
			"KAkiTQoaR3JwY1N0b3JlUmVwb1NlY3JldFJlcXVlc3QSDQoFdG9rZW4YASAB",
			"KAkSDAoEbmFtZRhlIAEoCRISCgpjcmVkZW50aWFsGGYgASgJIikKG0dycGNT",
			"dG9yZVJlcG9TZWNyZXRSZXNwb25zZRIKCgJvaxgBIAEoCCJeCiFHcnBjQXNz",
			"aWduUmVwb3NpdG9yeVNlY3JldFJlcXVlc3QSDQoFdG9rZW4YASABKAkSFQoN",
			"cmVwb3NpdG9yeV9pZBhlIAEoCRITCgtzZWNyZXRfbmFtZRhmIAEoCSJHCiJH",
			"cnBjQXNzaWduUmVwb3NpdG9yeVNlY3JldFJlc3BvbnNlEgoKAm9rGAEgASgI",
			"EhUKDXNlY3JldF9leGlzdHMYAiABKAgiSAoXR3JwY0RlbGV0ZVNlY3JldFJl",
			"cXVlc3QSDQoFdG9rZW4YASABKAkSEAoIY2F0ZWdvcnkYZSABKAkSDAoEbmFt",
			"ZRhmIAEoCSIrChhHcnBjRGVsZXRlU2VjcmV0UmVzcG9uc2USDwoHZGVsZXRl",
			"ZBgBIAEoCCJjCh5HcnBjUHVzaFdvcmtzcGFjZUJyYW5jaFJlcXVlc3QSDQoF",
			"dG9rZW4YASABKAkSFAoMd29ya3NwYWNlX2lkGGUgASgJEgwKBHJlcG8YZiAB",
			"KAkSDgoGYnJhbmNoGGcgASgJIo0BCh9HcnBjUHVzaFdvcmtzcGFjZUJyYW5j",
			"aFJlc3BvbnNlEg4KBmJyYW5jaBgBIAEoCRIOCgZjb21taXQYAiABKAkSDwoH",
			"Y29tbWl0cxgDIAEoBRINCgVmaWxlcxgEIAEoBRIVCg1jaGFuZ2VkX2xpbmVz",
			"GAUgASgFEhMKC2NvbXBhcmVfdXJsGAYgASgJIkUKHkdycGNCdWlsZFdvcmtz",
			"cGFjZUltYWdlUmVxdWVzdBINCgV0b2tlbhgBIAEoCRIUCgx3b3Jrc3BhY2Vf",
			"aWQYZSABKAkidAodR3JwY0J1aWxkV29ya3NwYWNlSW1hZ2VPdXRwdXQSDAoE",
			"bGluZRgBIAEoCRIQCghpc19lcnJvchgCIAEoCBITCgtpc19jb21wbGV0ZRgD",
			"IAEoCBIPCgdzdWNjZXNzGAQgASgIEg0KBWltYWdlGAUgASgJIi4KHUdycGNM",
			"aXN0U2FuZGJveEZsYXZvcnNSZXF1ZXN0Eg0KBXRva2VuGAEgASgJIjYKEUdy",
			"cGNTYW5kYm94Rmxhdm9yEgwKBG5hbWUYASABKAkSEwoLZGVzY3JpcHRpb24Y",
			"AiABKAkiVQoeR3JwY0xpc3RTYW5kYm94Rmxhdm9yc1Jlc3BvbnNlEjMKB2Zs",
			"YXZvcnMYASADKAsyIi50YWxhcnlvbmFpLmdycGMuR3JwY1NhbmRib3hGbGF2",
			"b3IiSQoiR3JwY0dldFdvcmtzcGFjZUltYWdlU3RhdHVzUmVxdWVzdBINCgV0",
			"b2tlbhgBIAEoCRIUCgx3b3Jrc3BhY2VfaWQYZSABKAkiaQojR3JwY0dldFdv",
			"cmtzcGFjZUltYWdlU3RhdHVzUmVzcG9uc2USEwoLbmVlZHNfaW1hZ2UYASAB",
			"KAgSDQoFYnVpbHQYAiABKAgSDQoFaW1hZ2UYAyABKAkSDwoHcHJvYmxlbRgE",
			"IAEoCSJ3ChVHcnBjV29ya3NwYWNlU25hcHNob3QSCgoCaWQYASABKAkSEgoK",
			"Y3JlYXRlZF9hdBgCIAEoCRIVCg1hcmNoaXZlX2J5dGVzGAMgASgDEhcKD3dv",
			"cmtzcGFjZV9ieXRlcxgEIAEoAxIOCgZyZWFzb24YBSABKAkiSAohR3JwY0xp",
			"c3RXb3Jrc3BhY2VTbmFwc2hvdHNSZXF1ZXN0Eg0KBXRva2VuGAEgASgJEhQK",
			"DHdvcmtzcGFjZV9pZBhlIAEoCSJfCiJHcnBjTGlzdFdvcmtzcGFjZVNuYXBz",
			"aG90c1Jlc3BvbnNlEjkKCXNuYXBzaG90cxgBIAMoCzImLnRhbGFyeW9uYWku",
			"Z3JwYy5HcnBjV29ya3NwYWNlU25hcHNob3QiSQoiR3JwY0NyZWF0ZVdvcmtz",
			"cGFjZVNuYXBzaG90UmVxdWVzdBINCgV0b2tlbhgBIAEoCRIUCgx3b3Jrc3Bh",
			"Y2VfaWQYZSABKAkieAojR3JwY0NyZWF0ZVdvcmtzcGFjZVNuYXBzaG90UmVz",
			"cG9uc2USOAoIc25hcHNob3QYASABKAsyJi50YWxhcnlvbmFpLmdycGMuR3Jw",
			"Y1dvcmtzcGFjZVNuYXBzaG90EhcKD3NraXBwZWRfYmVjYXVzZRgCIAEoCSJf",
			"CiNHcnBjUmVzdG9yZVdvcmtzcGFjZVNuYXBzaG90UmVxdWVzdBINCgV0b2tl",
			"bhgBIAEoCRIUCgx3b3Jrc3BhY2VfaWQYZSABKAkSEwoLc25hcHNob3RfaWQY",
			"ZiABKAkiMgokR3JwY1Jlc3RvcmVXb3Jrc3BhY2VTbmFwc2hvdFJlc3BvbnNl",
			"EgoKAm9rGAEgASgIIl4KIkdycGNEZWxldGVXb3Jrc3BhY2VTbmFwc2hvdFJl",
			"cXVlc3QSDQoFdG9rZW4YASABKAkSFAoMd29ya3NwYWNlX2lkGGUgASgJEhMK",
			"C3NuYXBzaG90X2lkGGYgASgJIjYKI0dycGNEZWxldGVXb3Jrc3BhY2VTbmFw",
			"c2hvdFJlc3BvbnNlEg8KB2RlbGV0ZWQYASABKAgijAEKIEdycGNFeGVjdXRl",
			"V29ya3NwYWNlU2hlbGxSZXF1ZXN0Eg0KBXRva2VuGAEgASgJEhQKDHdvcmtz",
			"cGFjZV9pZBhlIAEoCRIPCgdjb21tYW5kGGYgASgJEhcKD3RpbWVvdXRfc2Vj",
			"b25kcxhnIAEoBRIZChF3b3JraW5nX2RpcmVjdG9yeRhoIAEoCSJpCh9HcnBj",
			"RXhlY3V0ZVdvcmtzcGFjZVNoZWxsT3V0cHV0EgwKBGRhdGEYASABKAkSEAoI",
			"aXNfZXJyb3IYAiABKAgSEwoLaXNfY29tcGxldGUYAyABKAgSEQoJZXhpdF9j",
			"b2RlGAQgASgFQhKqAg9UYWxhcnlvbkFJLkdycGNiBnByb3RvMw==",
		};
		// FromGeneratedCode pairs the entries of the GeneratedClrTypeInfo array with the file's
		// top-level message descriptors by position, so the list order must match the message
		// order in the descriptor. The empty FileDescriptor array means the file declares no
		// imports, so any field that holds a message must use a type from this same list. In the
		// outer info, the two nulls mean the file has no top-level enums and no extensions. In
		// each inner entry, the property-name array is also matched by position to the message's
		// fields. For example, GrpcExecuteWorkspaceShellRequest lists Token, WorkspaceId, Command,
		// TimeoutSeconds and WorkingDirectory for its five fields. The four trailing nulls mean
		// the message has no oneofs, nested enums, extensions or nested messages.
		descriptor = pbr::FileDescriptor.FromGeneratedCode(global::System.Convert.FromBase64String(string.Concat(descriptorData)),
			new pbr::FileDescriptor[] { },
			new pbr::GeneratedClrTypeInfo(null, null, new pbr::GeneratedClrTypeInfo[] {
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcInitializeWorkspaceRequest), global::WelteLio.Grpc.GrpcInitializeWorkspaceRequest.Parser, new[]{ "Token", "WorkspaceId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcInitializeWorkspaceResponse), global::WelteLio.Grpc.GrpcInitializeWorkspaceResponse.Parser, new[]{ "Instruction", "Warnings" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcStoreRepoSecretRequest), global::WelteLio.Grpc.GrpcStoreRepoSecretRequest.Parser, new[]{ "Token", "Name", "Credential" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcStoreRepoSecretResponse), global::WelteLio.Grpc.GrpcStoreRepoSecretResponse.Parser, new[]{ "Ok" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAssignRepositorySecretRequest), global::WelteLio.Grpc.GrpcAssignRepositorySecretRequest.Parser, new[]{ "Token", "RepositoryId", "SecretName" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAssignRepositorySecretResponse), global::WelteLio.Grpc.GrpcAssignRepositorySecretResponse.Parser, new[]{ "Ok", "SecretExists" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcDeleteSecretRequest), global::WelteLio.Grpc.GrpcDeleteSecretRequest.Parser, new[]{ "Token", "Category", "Name" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcDeleteSecretResponse), global::WelteLio.Grpc.GrpcDeleteSecretResponse.Parser, new[]{ "Deleted" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcPushWorkspaceBranchRequest), global::WelteLio.Grpc.GrpcPushWorkspaceBranchRequest.Parser, new[]{ "Token", "WorkspaceId", "Repo", "Branch" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcPushWorkspaceBranchResponse), global::WelteLio.Grpc.GrpcPushWorkspaceBranchResponse.Parser, new[]{ "Branch", "Commit", "Commits", "Files", "ChangedLines", "CompareUrl" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcBuildWorkspaceImageRequest), global::WelteLio.Grpc.GrpcBuildWorkspaceImageRequest.Parser, new[]{ "Token", "WorkspaceId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcBuildWorkspaceImageOutput), global::WelteLio.Grpc.GrpcBuildWorkspaceImageOutput.Parser, new[]{ "Line", "IsError", "IsComplete", "Success", "Image" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcListSandboxFlavorsRequest), global::WelteLio.Grpc.GrpcListSandboxFlavorsRequest.Parser, new[]{ "Token" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcSandboxFlavor), global::WelteLio.Grpc.GrpcSandboxFlavor.Parser, new[]{ "Name", "Description" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcListSandboxFlavorsResponse), global::WelteLio.Grpc.GrpcListSandboxFlavorsResponse.Parser, new[]{ "Flavors" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcGetWorkspaceImageStatusRequest), global::WelteLio.Grpc.GrpcGetWorkspaceImageStatusRequest.Parser, new[]{ "Token", "WorkspaceId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcGetWorkspaceImageStatusResponse), global::WelteLio.Grpc.GrpcGetWorkspaceImageStatusResponse.Parser, new[]{ "NeedsImage", "Built", "Image", "Problem" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcWorkspaceSnapshot), global::WelteLio.Grpc.GrpcWorkspaceSnapshot.Parser, new[]{ "Id", "CreatedAt", "ArchiveBytes", "WorkspaceBytes", "Reason" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcListWorkspaceSnapshotsRequest), global::WelteLio.Grpc.GrpcListWorkspaceSnapshotsRequest.Parser, new[]{ "Token", "WorkspaceId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcListWorkspaceSnapshotsResponse), global::WelteLio.Grpc.GrpcListWorkspaceSnapshotsResponse.Parser, new[]{ "Snapshots" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcCreateWorkspaceSnapshotRequest), global::WelteLio.Grpc.GrpcCreateWorkspaceSnapshotRequest.Parser, new[]{ "Token", "WorkspaceId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcCreateWorkspaceSnapshotResponse), global::WelteLio.Grpc.GrpcCreateWorkspaceSnapshotResponse.Parser, new[]{ "Snapshot", "SkippedBecause" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcRestoreWorkspaceSnapshotRequest), global::WelteLio.Grpc.GrpcRestoreWorkspaceSnapshotRequest.Parser, new[]{ "Token", "WorkspaceId", "SnapshotId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcRestoreWorkspaceSnapshotResponse), global::WelteLio.Grpc.GrpcRestoreWorkspaceSnapshotResponse.Parser, new[]{ "Ok" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcDeleteWorkspaceSnapshotRequest), global::WelteLio.Grpc.GrpcDeleteWorkspaceSnapshotRequest.Parser, new[]{ "Token", "WorkspaceId", "SnapshotId" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcDeleteWorkspaceSnapshotResponse), global::WelteLio.Grpc.GrpcDeleteWorkspaceSnapshotResponse.Parser, new[]{ "Deleted" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcExecuteWorkspaceShellRequest), global::WelteLio.Grpc.GrpcExecuteWorkspaceShellRequest.Parser, new[]{ "Token", "WorkspaceId", "Command", "TimeoutSeconds", "WorkingDirectory" }, null, null, null, null),
				new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcExecuteWorkspaceShellOutput), global::WelteLio.Grpc.GrpcExecuteWorkspaceShellOutput.Parser, new[]{ "Data", "IsError", "IsComplete", "ExitCode" }, null, null, null, null)
			}));
	}
	#endregion
}
#endregion
}
#endregion
