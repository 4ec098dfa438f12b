#pragma warning disable 0414, 1591, 8981
#region Designer generated code
using grpc = global::Grpc.Core;

namespace WelteLio.Grpc;

[global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
public static class MalServiceGrpc
{
  static readonly string __ServiceName = "weltelio.grpc.MalServiceGrpc";

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGenerateRequest> __Marshaller_weltelio_grpc_GrpcGenerateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGenerateRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGenerateResponse> __Marshaller_weltelio_grpc_GrpcGenerateResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGenerateResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGenerateStreamResponse> __Marshaller_weltelio_grpc_GrpcGenerateStreamResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGenerateStreamResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcToolApprovalRequest> __Marshaller_weltelio_grpc_GrpcToolApprovalRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcToolApprovalRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcToolApprovalResponse> __Marshaller_weltelio_grpc_GrpcToolApprovalResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcToolApprovalResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSubmitPromptRequest> __Marshaller_weltelio_grpc_GrpcSubmitPromptRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSubmitPromptRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSubmitPromptResponse> __Marshaller_weltelio_grpc_GrpcSubmitPromptResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSubmitPromptResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContextInfoRequest> __Marshaller_weltelio_grpc_GrpcContextInfoRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContextInfoRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContextInfoResponse> __Marshaller_weltelio_grpc_GrpcContextInfoResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContextInfoResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationTargetsRequest> __Marshaller_weltelio_grpc_GrpcAutomationTargetsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationTargetsRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationTargetsResponse> __Marshaller_weltelio_grpc_GrpcAutomationTargetsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationTargetsResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest> __Marshaller_weltelio_grpc_GrpcStartAutomationDryRunRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse> __Marshaller_weltelio_grpc_GrpcStartAutomationDryRunResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAvailableToolsRequest> __Marshaller_weltelio_grpc_GrpcAvailableToolsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAvailableToolsRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAvailableToolsResponse> __Marshaller_weltelio_grpc_GrpcAvailableToolsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAvailableToolsResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcPlanRunsRequest> __Marshaller_weltelio_grpc_GrpcPlanRunsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcPlanRunsRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcPlanRunsResponse> __Marshaller_weltelio_grpc_GrpcPlanRunsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcPlanRunsResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcWithdrawPlanRequest> __Marshaller_weltelio_grpc_GrpcWithdrawPlanRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcWithdrawPlanRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcWithdrawPlanResponse> __Marshaller_weltelio_grpc_GrpcWithdrawPlanResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcWithdrawPlanResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcTokenValidationRequest> __Marshaller_weltelio_grpc_GrpcTokenValidationRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcTokenValidationRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcTokenValidationResponse> __Marshaller_weltelio_grpc_GrpcTokenValidationResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcTokenValidationResponse.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcMalInfoRequest> __Marshaller_weltelio_grpc_GrpcMalInfoRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcMalInfoRequest.Parser));
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcMalInfoResponse> __Marshaller_weltelio_grpc_GrpcMalInfoResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcMalInfoResponse.Parser));

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcGenerateRequest, global::WelteLio.Grpc.GrpcGenerateResponse> __Method_Generate = new grpc::Method<global::WelteLio.Grpc.GrpcGenerateRequest, global::WelteLio.Grpc.GrpcGenerateResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "Generate",
      __Marshaller_weltelio_grpc_GrpcGenerateRequest,
      __Marshaller_weltelio_grpc_GrpcGenerateResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcGenerateRequest, global::WelteLio.Grpc.GrpcGenerateStreamResponse> __Method_GenerateStream = new grpc::Method<global::WelteLio.Grpc.GrpcGenerateRequest, global::WelteLio.Grpc.GrpcGenerateStreamResponse>(
      grpc::MethodType.ServerStreaming,
      __ServiceName,
      "GenerateStream",
      __Marshaller_weltelio_grpc_GrpcGenerateRequest,
      __Marshaller_weltelio_grpc_GrpcGenerateStreamResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcToolApprovalRequest, global::WelteLio.Grpc.GrpcToolApprovalResponse> __Method_SubmitToolApproval = new grpc::Method<global::WelteLio.Grpc.GrpcToolApprovalRequest, global::WelteLio.Grpc.GrpcToolApprovalResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "SubmitToolApproval",
      __Marshaller_weltelio_grpc_GrpcToolApprovalRequest,
      __Marshaller_weltelio_grpc_GrpcToolApprovalResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcSubmitPromptRequest, global::WelteLio.Grpc.GrpcSubmitPromptResponse> __Method_SubmitPrompt = new grpc::Method<global::WelteLio.Grpc.GrpcSubmitPromptRequest, global::WelteLio.Grpc.GrpcSubmitPromptResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "SubmitPrompt",
      __Marshaller_weltelio_grpc_GrpcSubmitPromptRequest,
      __Marshaller_weltelio_grpc_GrpcSubmitPromptResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcContextInfoRequest, global::WelteLio.Grpc.GrpcContextInfoResponse> __Method_GetContextInfo = new grpc::Method<global::WelteLio.Grpc.GrpcContextInfoRequest, global::WelteLio.Grpc.GrpcContextInfoResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "GetContextInfo",
      __Marshaller_weltelio_grpc_GrpcContextInfoRequest,
      __Marshaller_weltelio_grpc_GrpcContextInfoResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcAutomationTargetsRequest, global::WelteLio.Grpc.GrpcAutomationTargetsResponse> __Method_GetAutomationTargets = new grpc::Method<global::WelteLio.Grpc.GrpcAutomationTargetsRequest, global::WelteLio.Grpc.GrpcAutomationTargetsResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "GetAutomationTargets",
      __Marshaller_weltelio_grpc_GrpcAutomationTargetsRequest,
      __Marshaller_weltelio_grpc_GrpcAutomationTargetsResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest, global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse> __Method_StartAutomationDryRun = new grpc::Method<global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest, global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "StartAutomationDryRun",
      __Marshaller_weltelio_grpc_GrpcStartAutomationDryRunRequest,
      __Marshaller_weltelio_grpc_GrpcStartAutomationDryRunResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcAvailableToolsRequest, global::WelteLio.Grpc.GrpcAvailableToolsResponse> __Method_GetAvailableTools = new grpc::Method<global::WelteLio.Grpc.GrpcAvailableToolsRequest, global::WelteLio.Grpc.GrpcAvailableToolsResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "GetAvailableTools",
      __Marshaller_weltelio_grpc_GrpcAvailableToolsRequest,
      __Marshaller_weltelio_grpc_GrpcAvailableToolsResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcPlanRunsRequest, global::WelteLio.Grpc.GrpcPlanRunsResponse> __Method_GetPlanRuns = new grpc::Method<global::WelteLio.Grpc.GrpcPlanRunsRequest, global::WelteLio.Grpc.GrpcPlanRunsResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "GetPlanRuns",
      __Marshaller_weltelio_grpc_GrpcPlanRunsRequest,
      __Marshaller_weltelio_grpc_GrpcPlanRunsResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcWithdrawPlanRequest, global::WelteLio.Grpc.GrpcWithdrawPlanResponse> __Method_WithdrawPlan = new grpc::Method<global::WelteLio.Grpc.GrpcWithdrawPlanRequest, global::WelteLio.Grpc.GrpcWithdrawPlanResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "WithdrawPlan",
      __Marshaller_weltelio_grpc_GrpcWithdrawPlanRequest,
      __Marshaller_weltelio_grpc_GrpcWithdrawPlanResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcTokenValidationRequest, global::WelteLio.Grpc.GrpcTokenValidationResponse> __Method_ValidateToken = new grpc::Method<global::WelteLio.Grpc.GrpcTokenValidationRequest, global::WelteLio.Grpc.GrpcTokenValidationResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "ValidateToken",
      __Marshaller_weltelio_grpc_GrpcTokenValidationRequest,
      __Marshaller_weltelio_grpc_GrpcTokenValidationResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static readonly grpc::Method<global::WelteLio.Grpc.GrpcMalInfoRequest, global::WelteLio.Grpc.GrpcMalInfoResponse> __Method_GetMalInfo = new grpc::Method<global::WelteLio.Grpc.GrpcMalInfoRequest, global::WelteLio.Grpc.GrpcMalInfoResponse>(
      grpc::MethodType.Unary,
      __ServiceName,
      "GetMalInfo",
      __Marshaller_weltelio_grpc_GrpcMalInfoRequest,
      __Marshaller_weltelio_grpc_GrpcMalInfoResponse);

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
  private static class __Helper_MessageCache<T>
  {
    public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
  }

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
  {
    #if !GRPC_DISABLE_FAST_SERIALIZATION && NETCOREAPP3_0_OR_GREATER
    if (message is global::Google.Protobuf.IBufferMessage)
    {
      context.SetPayloadLength(message.CalculateSize());
      global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
      context.Complete();
      return;
    }
    #endif
    context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
  }

  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
  {
    #if !GRPC_DISABLE_FAST_SERIALIZATION && NETCOREAPP3_0_OR_GREATER
    if (__Helper_MessageCache<T>.IsBufferMessage)
    {
      return parser.ParseFrom(context.PayloadAsReadOnlySequence());
    }
    #endif
    return parser.ParseFrom(context.PayloadAsNewBuffer());
  }

  /// <summary>Service descriptor</summary>
  public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
  {
    get { return global::WelteLio.Grpc.MalServiceReflection.Descriptor.Services[0]; }
  }

  /// <summary>Base class for server-side implementations of MalService</summary>
  [grpc::BindServiceMethod(typeof(MalServiceGrpc), "BindService")]
  public abstract class MalServiceGrpcBase
  {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcGenerateResponse> Generate(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task GenerateStream(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::IServerStreamWriter<global::WelteLio.Grpc.GrpcGenerateStreamResponse> responseStream, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcToolApprovalResponse> SubmitToolApproval(global::WelteLio.Grpc.GrpcToolApprovalRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcSubmitPromptResponse> SubmitPrompt(global::WelteLio.Grpc.GrpcSubmitPromptRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcContextInfoResponse> GetContextInfo(global::WelteLio.Grpc.GrpcContextInfoRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcAutomationTargetsResponse> GetAutomationTargets(global::WelteLio.Grpc.GrpcAutomationTargetsRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse> StartAutomationDryRun(global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcAvailableToolsResponse> GetAvailableTools(global::WelteLio.Grpc.GrpcAvailableToolsRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcPlanRunsResponse> GetPlanRuns(global::WelteLio.Grpc.GrpcPlanRunsRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcWithdrawPlanResponse> WithdrawPlan(global::WelteLio.Grpc.GrpcWithdrawPlanRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcTokenValidationResponse> ValidateToken(global::WelteLio.Grpc.GrpcTokenValidationRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::System.Threading.Tasks.Task<global::WelteLio.Grpc.GrpcMalInfoResponse> GetMalInfo(global::WelteLio.Grpc.GrpcMalInfoRequest request, grpc::ServerCallContext context)
    {
      throw new grpc::RpcException(new grpc::Status(grpc::StatusCode.Unimplemented, ""));
    }
  }

  /// <summary>Client for MalService</summary>
  public class MalServiceGrpcClient : grpc::ClientBase<MalServiceGrpcClient>
  {
    /// <summary>Creates a new client for MalService</summary>
    /// <param name="channel">The channel to use to make remote calls.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public MalServiceGrpcClient(grpc::ChannelBase channel) : base(channel)
    {
    }
    /// <summary>Creates a new client for MalService that uses a custom <c>CallInvoker</c>.</summary>
    /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public MalServiceGrpcClient(grpc::CallInvoker callInvoker) : base(callInvoker)
    {
    }
    /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    protected MalServiceGrpcClient() : base()
    {
    }
    /// <summary>Protected constructor to allow creation of configured clients.</summary>
    /// <param name="configuration">The client configuration.</param>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    protected MalServiceGrpcClient(ClientBaseConfiguration configuration) : base(configuration)
    {
    }

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcGenerateResponse Generate(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return Generate(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcGenerateResponse Generate(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_Generate, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcGenerateResponse> GenerateAsync(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GenerateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcGenerateResponse> GenerateAsync(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_Generate, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncServerStreamingCall<global::WelteLio.Grpc.GrpcGenerateStreamResponse> GenerateStream(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GenerateStream(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncServerStreamingCall<global::WelteLio.Grpc.GrpcGenerateStreamResponse> GenerateStream(global::WelteLio.Grpc.GrpcGenerateRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncServerStreamingCall(__Method_GenerateStream, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcToolApprovalResponse SubmitToolApproval(global::WelteLio.Grpc.GrpcToolApprovalRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return SubmitToolApproval(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcToolApprovalResponse SubmitToolApproval(global::WelteLio.Grpc.GrpcToolApprovalRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_SubmitToolApproval, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcToolApprovalResponse> SubmitToolApprovalAsync(global::WelteLio.Grpc.GrpcToolApprovalRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return SubmitToolApprovalAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcToolApprovalResponse> SubmitToolApprovalAsync(global::WelteLio.Grpc.GrpcToolApprovalRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_SubmitToolApproval, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcSubmitPromptResponse SubmitPrompt(global::WelteLio.Grpc.GrpcSubmitPromptRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return SubmitPrompt(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcSubmitPromptResponse SubmitPrompt(global::WelteLio.Grpc.GrpcSubmitPromptRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_SubmitPrompt, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcSubmitPromptResponse> SubmitPromptAsync(global::WelteLio.Grpc.GrpcSubmitPromptRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return SubmitPromptAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcSubmitPromptResponse> SubmitPromptAsync(global::WelteLio.Grpc.GrpcSubmitPromptRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_SubmitPrompt, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcContextInfoResponse GetContextInfo(global::WelteLio.Grpc.GrpcContextInfoRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetContextInfo(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcContextInfoResponse GetContextInfo(global::WelteLio.Grpc.GrpcContextInfoRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_GetContextInfo, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcContextInfoResponse> GetContextInfoAsync(global::WelteLio.Grpc.GrpcContextInfoRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetContextInfoAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcContextInfoResponse> GetContextInfoAsync(global::WelteLio.Grpc.GrpcContextInfoRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_GetContextInfo, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcAutomationTargetsResponse GetAutomationTargets(global::WelteLio.Grpc.GrpcAutomationTargetsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetAutomationTargets(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcAutomationTargetsResponse GetAutomationTargets(global::WelteLio.Grpc.GrpcAutomationTargetsRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_GetAutomationTargets, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcAutomationTargetsResponse> GetAutomationTargetsAsync(global::WelteLio.Grpc.GrpcAutomationTargetsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetAutomationTargetsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcAutomationTargetsResponse> GetAutomationTargetsAsync(global::WelteLio.Grpc.GrpcAutomationTargetsRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_GetAutomationTargets, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse StartAutomationDryRun(global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return StartAutomationDryRun(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse StartAutomationDryRun(global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_StartAutomationDryRun, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse> StartAutomationDryRunAsync(global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return StartAutomationDryRunAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse> StartAutomationDryRunAsync(global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_StartAutomationDryRun, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcAvailableToolsResponse GetAvailableTools(global::WelteLio.Grpc.GrpcAvailableToolsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetAvailableTools(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcAvailableToolsResponse GetAvailableTools(global::WelteLio.Grpc.GrpcAvailableToolsRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_GetAvailableTools, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcAvailableToolsResponse> GetAvailableToolsAsync(global::WelteLio.Grpc.GrpcAvailableToolsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetAvailableToolsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcAvailableToolsResponse> GetAvailableToolsAsync(global::WelteLio.Grpc.GrpcAvailableToolsRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_GetAvailableTools, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcPlanRunsResponse GetPlanRuns(global::WelteLio.Grpc.GrpcPlanRunsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetPlanRuns(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcPlanRunsResponse GetPlanRuns(global::WelteLio.Grpc.GrpcPlanRunsRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_GetPlanRuns, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcPlanRunsResponse> GetPlanRunsAsync(global::WelteLio.Grpc.GrpcPlanRunsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetPlanRunsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcPlanRunsResponse> GetPlanRunsAsync(global::WelteLio.Grpc.GrpcPlanRunsRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_GetPlanRuns, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcWithdrawPlanResponse WithdrawPlan(global::WelteLio.Grpc.GrpcWithdrawPlanRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return WithdrawPlan(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcWithdrawPlanResponse WithdrawPlan(global::WelteLio.Grpc.GrpcWithdrawPlanRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_WithdrawPlan, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcWithdrawPlanResponse> WithdrawPlanAsync(global::WelteLio.Grpc.GrpcWithdrawPlanRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return WithdrawPlanAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcWithdrawPlanResponse> WithdrawPlanAsync(global::WelteLio.Grpc.GrpcWithdrawPlanRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_WithdrawPlan, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcTokenValidationResponse ValidateToken(global::WelteLio.Grpc.GrpcTokenValidationRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return ValidateToken(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcTokenValidationResponse ValidateToken(global::WelteLio.Grpc.GrpcTokenValidationRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_ValidateToken, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcTokenValidationResponse> ValidateTokenAsync(global::WelteLio.Grpc.GrpcTokenValidationRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return ValidateTokenAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcTokenValidationResponse> ValidateTokenAsync(global::WelteLio.Grpc.GrpcTokenValidationRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_ValidateToken, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcMalInfoResponse GetMalInfo(global::WelteLio.Grpc.GrpcMalInfoRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetMalInfo(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual global::WelteLio.Grpc.GrpcMalInfoResponse GetMalInfo(global::WelteLio.Grpc.GrpcMalInfoRequest request, grpc::CallOptions options)
    {
      return CallInvoker.BlockingUnaryCall(__Method_GetMalInfo, null, options, request);
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcMalInfoResponse> GetMalInfoAsync(global::WelteLio.Grpc.GrpcMalInfoRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
    {
      return GetMalInfoAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
    }
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    public virtual grpc::AsyncUnaryCall<global::WelteLio.Grpc.GrpcMalInfoResponse> GetMalInfoAsync(global::WelteLio.Grpc.GrpcMalInfoRequest request, grpc::CallOptions options)
    {
      return CallInvoker.AsyncUnaryCall(__Method_GetMalInfo, null, options, request);
    }
    /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    protected override MalServiceGrpcClient NewInstance(ClientBaseConfiguration configuration)
    {
      return new MalServiceGrpcClient(configuration);
    }
  }

  /// <summary>Creates service definition that can be registered with a server</summary>
  /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  public static grpc::ServerServiceDefinition BindService(MalServiceGrpcBase serviceImpl)
  {
    return grpc::ServerServiceDefinition.CreateBuilder()
        .AddMethod(__Method_Generate, serviceImpl.Generate)
        .AddMethod(__Method_GenerateStream, serviceImpl.GenerateStream)
        .AddMethod(__Method_SubmitToolApproval, serviceImpl.SubmitToolApproval)
        .AddMethod(__Method_SubmitPrompt, serviceImpl.SubmitPrompt)
        .AddMethod(__Method_GetContextInfo, serviceImpl.GetContextInfo)
        .AddMethod(__Method_GetAutomationTargets, serviceImpl.GetAutomationTargets)
        .AddMethod(__Method_StartAutomationDryRun, serviceImpl.StartAutomationDryRun)
        .AddMethod(__Method_GetAvailableTools, serviceImpl.GetAvailableTools)
        .AddMethod(__Method_GetPlanRuns, serviceImpl.GetPlanRuns)
        .AddMethod(__Method_WithdrawPlan, serviceImpl.WithdrawPlan)
        .AddMethod(__Method_ValidateToken, serviceImpl.ValidateToken)
        .AddMethod(__Method_GetMalInfo, serviceImpl.GetMalInfo).Build();
  }

  /// <summary>Register service method with a service binder with or without implementation. Useful when customizing the service binding logic.</summary>
  /// <param name="serviceBinder">Service methods will be bound by calling <c>AddMethod</c> on this object.</param>
  /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  public static void BindService(grpc::ServiceBinderBase serviceBinder, MalServiceGrpcBase serviceImpl)
  {
    serviceBinder.AddMethod(__Method_Generate, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGenerateRequest, global::WelteLio.Grpc.GrpcGenerateResponse>(serviceImpl.Generate));
    serviceBinder.AddMethod(__Method_GenerateStream, serviceImpl == null ? null : new grpc::ServerStreamingServerMethod<global::WelteLio.Grpc.GrpcGenerateRequest, global::WelteLio.Grpc.GrpcGenerateStreamResponse>(serviceImpl.GenerateStream));
    serviceBinder.AddMethod(__Method_SubmitToolApproval, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcToolApprovalRequest, global::WelteLio.Grpc.GrpcToolApprovalResponse>(serviceImpl.SubmitToolApproval));
    serviceBinder.AddMethod(__Method_SubmitPrompt, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcSubmitPromptRequest, global::WelteLio.Grpc.GrpcSubmitPromptResponse>(serviceImpl.SubmitPrompt));
    serviceBinder.AddMethod(__Method_GetContextInfo, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcContextInfoRequest, global::WelteLio.Grpc.GrpcContextInfoResponse>(serviceImpl.GetContextInfo));
    serviceBinder.AddMethod(__Method_GetAutomationTargets, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcAutomationTargetsRequest, global::WelteLio.Grpc.GrpcAutomationTargetsResponse>(serviceImpl.GetAutomationTargets));
    serviceBinder.AddMethod(__Method_StartAutomationDryRun, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcStartAutomationDryRunRequest, global::WelteLio.Grpc.GrpcStartAutomationDryRunResponse>(serviceImpl.StartAutomationDryRun));
    serviceBinder.AddMethod(__Method_GetAvailableTools, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcAvailableToolsRequest, global::WelteLio.Grpc.GrpcAvailableToolsResponse>(serviceImpl.GetAvailableTools));
    serviceBinder.AddMethod(__Method_GetPlanRuns, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcPlanRunsRequest, global::WelteLio.Grpc.GrpcPlanRunsResponse>(serviceImpl.GetPlanRuns));
    serviceBinder.AddMethod(__Method_WithdrawPlan, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcWithdrawPlanRequest, global::WelteLio.Grpc.GrpcWithdrawPlanResponse>(serviceImpl.WithdrawPlan));
    serviceBinder.AddMethod(__Method_ValidateToken, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcTokenValidationRequest, global::WelteLio.Grpc.GrpcTokenValidationResponse>(serviceImpl.ValidateToken));
    serviceBinder.AddMethod(__Method_GetMalInfo, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcMalInfoRequest, global::WelteLio.Grpc.GrpcMalInfoResponse>(serviceImpl.GetMalInfo));
  }

}
#endregion
