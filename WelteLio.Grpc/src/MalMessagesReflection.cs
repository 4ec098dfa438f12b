#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace WelteLio.Grpc {

  /// <summary>Holder for reflection information generated from Protos/MalMessages.proto</summary>
  public static class MalMessagesReflection {

    #region Descriptor
    /// <summary>File descriptor for Protos/MalMessages.proto</summary>
    public static pbr::FileDescriptor Descriptor {
      // Returns the cached field without any check. The static constructor always runs before the
      // first access to any static member, so a caller never sees the field before it is assigned.
      // If that constructor threw, this read and every later one throws
      // TypeInitializationException instead of returning null.
      get { return descriptor; }
    }
    /// <summary>
    /// Written only by the static constructor below, and nothing else in this class assigns it, so
    /// after type initialization it holds one fixed descriptor for the life of the process. Being
    /// private and exposed only through a getter, callers cannot replace it.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// The runtime runs a static constructor at most once per type and blocks other threads until
    /// it finishes, so the descriptor is built exactly once even under concurrent first use.
    /// Because this class declares an explicit static constructor, the type is not marked
    /// beforefieldinit. Initialization therefore happens at the first real use of a static member,
    /// such as reading Descriptor, and not at some earlier point the runtime might pick.
    /// </summary>
    static MalMessagesReflection() {
      // The literal is split into many short pieces and joined with string.Concat before decoding,
      // so the result is one base64 string. Convert.FromBase64String rejects text with bad
      // characters or bad padding by throwing FormatException. Since this runs inside the static
      // constructor, that error would reach callers wrapped in TypeInitializationException, and
      // the type would stay unusable. The decoded bytes are the serialized descriptor that
      // FromGeneratedCode parses next. Changing any piece by hand breaks either the decoding or
      // the parsing.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "ChFNYWxNZXNzYWdlcy5wcm90bxIPdGFsYXJ5b25haS5ncnBjItoBChNHcnBj",
            "R2VuZXJhdGVSZXF1ZXN0Eg0KBXRva2VuGAEgASgJEg4KBnByb21wdBgCIAEo",
            "CRIQCgh1c2VyX3VpZBgDIAEoCRIWCg51c2VyX2ZpcnN0bmFtZRgEIAEoCRIT",
            "Cgt0aW1lbGluZV9pZBgFIAEoCRISCgp1c2VyX3Rva2VuGAcgASgJEjMKCHNu",
            "aXBwZXRzGAggAygLMiEudGFsYXJ5b25haS5ncnBjLkdycGNTbmlwcGV0SW5w",
            "dXRKBAgGEAdSFmhpc3RvcnlfY29udGVudF9oYXNoZXMiMAoQR3JwY1NuaXBw",
            "ZXRJbnB1dBILCgNrZXkYASABKAkSDwoHY29udGVudBgCIAEoCSKpAQoUR3Jw",
            "Y0dlbmVyYXRlUmVzcG9uc2USDgoGcmVzdWx0GAEgASgJEhIKCmlzX3N1Y2Nl",
            "c3MYAiABKAgSFQoNZXJyb3JfbWVzc2FnZRgDIAEoCRIdChVyZXNwb25zZV9j",
            "b250ZW50X2hhc2gYBCABKAkSGQoRaXNfcHJvdmlkZXJfZXJyb3IYBiABKAhK",
            "BAgFEAZSFnVwZGF0ZWRfaGlzdG9yeV9oYXNoZXMihQIKEUdycGNSZWFzb25p",
            "bmdTdGVwEg8KB3N0ZXBfaWQYASABKAkSEAoIc2VxdWVuY2UYAiABKAUSNQoJ",
            "c3RlcF90eXBlGAMgASgOMiIudGFsYXJ5b25haS5ncnBjLlJlYXNvbmluZ1N0",
            "ZXBUeXBlEg8KB2NvbnRlbnQYBCABKAkSEAoIaXNfZmluYWwYBSABKAgSQgoI",
            "bWV0YWRhdGEYBiADKAsyMC50YWxhcnlvbmFpLmdycGMuR3JwY1JlYXNvbmlu",
            "Z1N0ZXAuTWV0YWRhdGFFbnRyeRovCg1NZXRhZGF0YUVudHJ5EgsKA2tleRgB",
            "IAEoCRINCgV2YWx1ZRgCIAEoCToCOAEiwAEKGkdycGNHZW5lcmF0ZVN0cmVh",
            "bVJlc3BvbnNlEg0KBWNodW5rGAEgASgJEhMKC2lzX2NvbXBsZXRlGAIgASgI",
            "EhAKCGlzX2Vycm9yGAMgASgIEhUKDWVycm9yX21lc3NhZ2UYBCABKAkSOgoO",
            "cmVhc29uaW5nX3N0ZXAYBSABKAsyIi50YWxhcnlvbmFpLmdycGMuR3JwY1Jl",
            "YXNvbmluZ1N0ZXASGQoRaXNfcHJvdmlkZXJfZXJyb3IYBiABKAgiFAoSR3Jw",
            "Y01hbEluZm9SZXF1ZXN0InsKE0dycGNNYWxJbmZvUmVzcG9uc2USDgoGbWFs",
            "X2lkGAEgASgJEgwKBGhvc3QYAiABKAkSDAoEcG9ydBgDIAEoBRIVCg1wcm92",
            "aWRlcl90eXBlGAQgASgJEhAKCGlzX3JlYWR5GAUgASgIEg8KB3ZlcnNpb24Y",
            "BiABKAkijQEKF0dycGNUb29sQXBwcm92YWxSZXF1ZXN0Eg0KBXRva2VuGAEg",
            "ASgJEhAKCHVzZXJfdWlkGAIgASgJEhMKC2FwcHJvdmFsX2lkGAMgASgJEhAK",
            "CGFwcHJvdmVkGAQgASgIEhIKCnVzZXJfdG9rZW4YBSABKAkSFgoOYXBwcm92",
            "ZWRfaXRlbXMYBiADKAkiLAoYR3JwY1Rvb2xBcHByb3ZhbFJlc3BvbnNlEhAK",
            "CGFjY2VwdGVkGAEgASgIIqgBChdHcnBjU3VibWl0UHJvbXB0UmVxdWVzdBIN",
            "CgV0b2tlbhgBIAEoCRIQCgh1c2VyX3VpZBgCIAEoCRITCgt0aW1lbGluZV9p",
            "ZBgDIAEoCRIOCgZwcm9tcHQYBCABKAkSMwoIc25pcHBldHMYBSADKAsyIS50",
            "YWxhcnlvbmFpLmdycGMuR3JwY1NuaXBwZXRJbnB1dBISCgp1c2VyX3Rva2Vu",
            "GAYgASgJImwKGEdycGNTdWJtaXRQcm9tcHRSZXNwb25zZRI5CgdvdXRjb21l",
            "GAEgASgOMigudGFsYXJ5b25haS5ncnBjLkdycGNTdWJtaXRQcm9tcHRPdXRj",
            "b21lEhUKDWVycm9yX21lc3NhZ2UYAiABKAkiQQocR3JwY0F1dG9tYXRpb25U",
            "YXJnZXRzUmVxdWVzdBINCgV0b2tlbhgBIAEoCRISCgp1c2VyX3Rva2VuGAIg",
            "ASgJIjAKFEdycGNBdXRvbWF0aW9uVGFyZ2V0EgoKAmlkGAEgASgJEgwKBG5h",
            "bWUYAiABKAkitQEKHUdycGNBdXRvbWF0aW9uVGFyZ2V0c1Jlc3BvbnNlEhIK",
            "CmlzX3N1Y2Nlc3MYASABKAgSFQoNZXJyb3JfbWVzc2FnZRgCIAEoCRI0CgVu",
            "b2RlcxgDIAMoCzIlLnRhbGFyeW9uYWkuZ3JwYy5HcnBjQXV0b21hdGlvblRh",
            "cmdldBIzCgRhcHBzGAQgAygLMiUudGFsYXJ5b25haS5ncnBjLkdycGNBdXRv",
            "bWF0aW9uVGFyZ2V0ImgKIEdycGNTdGFydEF1dG9tYXRpb25EcnlSdW5SZXF1",
            "ZXN0Eg0KBXRva2VuGAEgASgJEhAKCHVzZXJfdWlkGAIgASgJEg8KB3Rhc2tf",
            "aWQYAyABKAkSEgoKdXNlcl90b2tlbhgEIAEoCSJYCiFHcnBjU3RhcnRBdXRv",
            "bWF0aW9uRHJ5UnVuUmVzcG9uc2USEgoKaXNfc3RhcnRlZBgBIAEoCBIOCgZz",
            "dGF0dXMYAiABKAkSDwoHbWVzc2FnZRgDIAEoCSJiChZHcnBjQ29udGV4dElu",
            "Zm9SZXF1ZXN0Eg0KBXRva2VuGAEgASgJEhAKCHVzZXJfdWlkGAIgASgJEhMK",
            "C3RpbWVsaW5lX2lkGAMgASgJEhIKCnVzZXJfdG9rZW4YBCABKAkilQMKF0dy",
            "cGNDb250ZXh0SW5mb1Jlc3BvbnNlEhIKCmlzX3N1Y2Nlc3MYASABKAgSFQoN",
            "ZXJyb3JfbWVzc2FnZRgCIAEoCRINCgVtb2RlbBgDIAEoCRIaChJtZXNzYWdl",
            "c19pbl93aW5kb3cYBCABKAUSHQoVbWVzc2FnZXNfZnVsbF9jb250ZW50GAUg",
            "ASgFEhsKE21lc3NhZ2VzX3Nob3J0X2Zvcm0YBiABKAUSHAoUbWVzc2FnZXNf",
            "aW5fdGltZWxpbmUYByABKAUSFAoMc3lzdGVtX2NoYXJzGAggASgFEhIKCmZh",
            "Y3RfY291bnQYCSABKAUSEgoKZmFjdF9jaGFycxgKIAEoBRIVCg1oaXN0b3J5",
            "X2NoYXJzGAsgASgFEhoKEmhpc3RvcnlfY2hhcnNfZnVsbBgMIAEoBRISCgp0",
            "b29sX2NvdW50GA0gASgFEhIKCnRvb2xfY2hhcnMYDiABKAUSFQoNcmVxdWVz",
            "dF9jaGFycxgPIAEoBRIaChJtZXNzYWdlc19zaG9ydGVuZWQYECABKAUicAoT",
            "R3JwY1BsYW5SdW5zUmVxdWVzdBINCgV0b2tlbhgBIAEoCRIQCgh1c2VyX3Vp",
            "ZBgCIAEoCRISCgp1c2VyX3Rva2VuGAMgASgJEhMKC3RpbWVsaW5lX2lkGAQg",
            "ASgJEg8KB3BsYW5faWQYBSABKAkiYQoLR3JwY1BsYW5SdW4SDwoHcGxhbl9p",
            "ZBgBIAEoCRIZChFvcmlnaW5fbWVzc2FnZV9pZBgCIAEoCRIRCglwbGFuX2pz",
            "b24YAyABKAkSEwoLc3RhdHVzX2pzb24YBCABKAkibQoUR3JwY1BsYW5SdW5z",
            "UmVzcG9uc2USEgoKaXNfc3VjY2VzcxgBIAEoCBIVCg1lcnJvcl9tZXNzYWdl",
            "GAIgASgJEioKBHJ1bnMYAyADKAsyHC50YWxhcnlvbmFpLmdycGMuR3JwY1Bs",
            "YW5SdW4iXwoXR3JwY1dpdGhkcmF3UGxhblJlcXVlc3QSDQoFdG9rZW4YASAB",
            "KAkSEAoIdXNlcl91aWQYAiABKAkSEgoKdXNlcl90b2tlbhgDIAEoCRIPCgdw",
            "bGFuX2lkGAQgASgJIj0KGEdycGNXaXRoZHJhd1BsYW5SZXNwb25zZRIQCghh",
            "Y2NlcHRlZBgBIAEoCBIPCgdtZXNzYWdlGAIgASgJIj4KGUdycGNBdmFpbGFi",
            "bGVUb29sc1JlcXVlc3QSDQoFdG9rZW4YASABKAkSEgoKdXNlcl90b2tlbhgC",
            "IAEoCSJ2ChJHcnBjVG9vbERlZmluaXRpb24SDAoEbmFtZRgBIAEoCRITCgtk",
            "ZXNjcmlwdGlvbhgCIAEoCRIXCg9wYXJhbWV0ZXJzX2pzb24YAyABKAkSEAoI",
            "YXVkaWVuY2UYBCABKAkSEgoKY2FwYWJpbGl0eRgFIAEoCSJ7ChpHcnBjQXZh",
            "aWxhYmxlVG9vbHNSZXNwb25zZRISCgppc19zdWNjZXNzGAEgASgIEhUKDWVy",
            "cm9yX21lc3NhZ2UYAiABKAkSMgoFdG9vbHMYAyADKAsyIy50YWxhcnlvbmFp",
            "LmdycGMuR3JwY1Rvb2xEZWZpbml0aW9uKowDChFSZWFzb25pbmdTdGVwVHlw",
            "ZRIjCh9SRUFTT05JTkdfU1RFUF9UWVBFX1VOU1BFQ0lGSUVEEAASJAogUkVB",
            "U09OSU5HX1NURVBfVFlQRV9MTE1fUkVTUE9OU0UQARIhCh1SRUFTT05JTkdf",
            "U1RFUF9UWVBFX1RPT0xfQ0FMTBACEiMKH1JFQVNPTklOR19TVEVQX1RZUEVf",
            "VE9PTF9SRVNVTFQQAxIrCidSRUFTT05JTkdfU1RFUF9UWVBFX0FXQUlUSU5H",
            "X1VTRVJfSU5QVVQQBBIdChlSRUFTT05JTkdfU1RFUF9UWVBFX0VSUk9SEAUS",
            "IAocUkVBU09OSU5HX1NURVBfVFlQRV9DT01QTEVURRAGEiQKIFJFQVNPTklO",
            "R19TVEVQX1RZUEVfUFJPTVBUX0FEREVEEAcSKQolUkVBU09OSU5HX1NURVBf",
            "VFlQRV9ERUxFR0FURV9QUk9HUkVTUxAIEiUKIVJFQVNPTklOR19TVEVQX1RZ",
            "UEVfUExBTl9QUk9HUkVTUxAJKtgBChdHcnBjU3VibWl0UHJvbXB0T3V0Y29t",
            "ZRIlCiFTVUJNSVRfUFJPTVBUX09VVENPTUVfVU5TUEVDSUZJRUQQABIgChxT",
            "VUJNSVRfUFJPTVBUX09VVENPTUVfUVVFVUVEEAESKQolU1VCTUlUX1BST01Q",
            "VF9PVVRDT01FX05PX1JVTk5JTkdfVFVSThACEiUKIVNVQk1JVF9QUk9NUFRf",
            "T1VUQ09NRV9UVVJOX0VORElORxADEiIKHlNVQk1JVF9QUk9NUFRfT1VUQ09N",
            "RV9SRUpFQ1RFRBAEQhKqAg9UYWxhcnlvbkFJLkdycGNiBnByb3RvMw=="));
      // The second argument is an empty dependency array, so the descriptor is built with no other
      // file descriptors to resolve against. The outer GeneratedClrTypeInfo lists the top-level
      // enum types ReasoningStepType and GrpcSubmitPromptOutcome, passes null for extensions, and
      // then lists one entry per top-level message. The library pairs these entries with the
      // message declarations in the decoded bytes by position, so their order must match the order
      // of messages in the descriptor.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::WelteLio.Grpc.ReasoningStepType), typeof(global::WelteLio.Grpc.GrpcSubmitPromptOutcome), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcGenerateRequest), global::WelteLio.Grpc.GrpcGenerateRequest.Parser, new[]{ "Token", "Prompt", "UserUid", "UserFirstname", "TimelineId", "UserToken", "Snippets" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcSnippetInput), global::WelteLio.Grpc.GrpcSnippetInput.Parser, new[]{ "Key", "Content" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcGenerateResponse), global::WelteLio.Grpc.GrpcGenerateResponse.Parser, new[]{ "Result", "IsSuccess", "ErrorMessage", "ResponseContentHash", "IsProviderError" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcReasoningStep), global::WelteLio.Grpc.GrpcReasoningStep.Parser, new[]{ "StepId", "Sequence", "StepType", "Content", "IsFinal", "Metadata" }, null, null, null, new pbr::GeneratedClrTypeInfo[] { null, }),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcGenerateStreamResponse), global::WelteLio.Grpc.GrpcGenerateStreamResponse.Parser, new[]{ "Chunk", "IsComplete", "IsError", "ErrorMessage", "ReasoningStep", "IsProviderError" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcMalInfoRequest), global::WelteLio.Grpc.GrpcMalInfoRequest.Parser, null, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcMalInfoResponse), global::WelteLio.Grpc.GrpcMalInfoResponse.Parser, new[]{ "MalId", "Host", "Port", "ProviderType", "IsReady", "Version" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcToolApprovalRequest), global::WelteLio.Grpc.GrpcToolApprovalRequest.Parser, new[]{ "Token", "UserUid", "ApprovalId", "Approved", "UserToken", "ApprovedItems" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcToolApprovalResponse), global::WelteLio.Grpc.GrpcToolApprovalResponse.Parser, new[]{ "Accepted" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcSubmitPromptRequest), global::WelteLio.Grpc.GrpcSubmitPromptRequest.Parser, new[]{ "Token", "UserUid", "TimelineId", "Prompt", "Snippets", "UserToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcSubmitPromptResponse), global::WelteLio.Grpc.GrpcSubmitPromptResponse.Parser, new[]{ "Outcome", "ErrorMessage" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAutomationTargetsRequest), global::WelteLio.Grpc.GrpcAutomationTargetsRequest.Parser, new[]{ "Token", "UserToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAutomationTarget), global::WelteLio.Grpc.GrpcAutomationTarget.Parser, new[]{ "Id", "Name" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAutomationTargetsResponse), global::WelteLio.Grpc.GrpcAutomationTargetsResponse.Parser, new[]{ "IsSuccess", "ErrorMessage", "Nodes", "Apps" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest), global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest.Parser, new[]{ "Token", "UserUid", "TaskId", "UserToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse), global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse.Parser, new[]{ "IsStarted", "Status", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcContextInfoRequest), global::WelteLio.Grpc.GrpcContextInfoRequest.Parser, new[]{ "Token", "UserUid", "TimelineId", "UserToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcContextInfoResponse), global::WelteLio.Grpc.GrpcContextInfoResponse.Parser, new[]{ "IsSuccess", "ErrorMessage", "Model", "MessagesInWindow", "MessagesFullContent", "MessagesShortForm", "MessagesInTimeline", "SystemChars", "FactCount", "FactChars", "HistoryChars", "HistoryCharsFull", "ToolCount", "ToolChars", "RequestChars", "MessagesShortened" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcPlanRunsRequest), global::WelteLio.Grpc.GrpcPlanRunsRequest.Parser, new[]{ "Token", "UserUid", "UserToken", "TimelineId", "PlanId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcPlanRun), global::WelteLio.Grpc.GrpcPlanRun.Parser, new[]{ "PlanId", "OriginMessageId", "PlanJson", "StatusJson" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcPlanRunsResponse), global::WelteLio.Grpc.GrpcPlanRunsResponse.Parser, new[]{ "IsSuccess", "ErrorMessage", "Runs" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcWithdrawPlanRequest), global::WelteLio.Grpc.GrpcWithdrawPlanRequest.Parser, new[]{ "Token", "UserUid", "UserToken", "PlanId" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcWithdrawPlanResponse), global::WelteLio.Grpc.GrpcWithdrawPlanResponse.Parser, new[]{ "Accepted", "Message" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAvailableToolsRequest), global::WelteLio.Grpc.GrpcAvailableToolsRequest.Parser, new[]{ "Token", "UserToken" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcToolDefinition), global::WelteLio.Grpc.GrpcToolDefinition.Parser, new[]{ "Name", "Description", "ParametersJson", "Audience", "Capability" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::WelteLio.Grpc.GrpcAvailableToolsResponse), global::WelteLio.Grpc.GrpcAvailableToolsResponse.Parser, new[]{ "IsSuccess", "ErrorMessage", "Tools" }, null, null, null, null)
          }));
    }
    #endregion
  }
}

#endregion Designer generated code
