#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace WelteLio.Grpc {
  public static partial class MemoryServiceGrpc
  {
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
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

    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      #if !GRPC_DISABLE_PROTOBUF_BUFFER_SERIALIZATION
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      #endif
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    #region Descriptors
    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      get { return global::WelteLio.Grpc.MemoryServiceReflection.Descriptor.Services[0]; }
    }
    #endregion

    #region Server
    /// <summary>Creates service definition that can be registered with a server</summary>
    /// <param name="serviceImpl">An object implementing the server-side handling logic.</param>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    public static grpc::ServerServiceDefinition BindService(MemoryServiceGrpcBase serviceImpl)
    {
      return grpc::ServerServiceDefinition.CreateBuilder()
          .AddMethod(__Method_CreateTimeline, serviceImpl.CreateTimeline)
          .AddMethod(__Method_CreateParallelTimeline, serviceImpl.CreateParallelTimeline)
          .AddMethod(__Method_DestroyTimeline, serviceImpl.DestroyTimeline)
          .AddMethod(__Method_RenameTimeline, serviceImpl.RenameTimeline)
          .AddMethod(__Method_GetTimelineById, serviceImpl.GetTimelineById)
          .AddMethod(__Method_GetMainTimeline, serviceImpl.GetMainTimeline)
          .AddMethod(__Method_GetTimelinesByUserId, serviceImpl.GetTimelinesByUserId)
          .AddMethod(__Method_GetMessageById, serviceImpl.GetMessageById)
          .AddMethod(__Method_GetMessages, serviceImpl.GetMessages)
          .AddMethod(__Method_GetSummarizedMessages, serviceImpl.GetSummarizedMessages)
          .AddMethod(__Method_StoreMessages, serviceImpl.StoreMessages)
          .AddMethod(__Method_StoreUserByUserId, serviceImpl.StoreUserByUserId)
          .AddMethod(__Method_GetUserById, serviceImpl.GetUserById)
          .AddMethod(__Method_GetUserByUserId, serviceImpl.GetUserByUserId)
          .AddMethod(__Method_GetContextByUserId, serviceImpl.GetContextByUserId)
          .AddMethod(__Method_GetUserContexts, serviceImpl.GetUserContexts)
          .AddMethod(__Method_GetSnippetByKey, serviceImpl.GetSnippetByKey)
          .AddMethod(__Method_StoreSnippets, serviceImpl.StoreSnippets)
          .AddMethod(__Method_DeleteSnippetsByTimeline, serviceImpl.DeleteSnippetsByTimeline)
          .AddMethod(__Method_GetToolResultById, serviceImpl.GetToolResultById)
          .AddMethod(__Method_GetToolResultsByMessageId, serviceImpl.GetToolResultsByMessageId)
          .AddMethod(__Method_SearchToolResults, serviceImpl.SearchToolResults)
          .AddMethod(__Method_StoreToolResults, serviceImpl.StoreToolResults)
          .AddMethod(__Method_CreateContainer, serviceImpl.CreateContainer)
          .AddMethod(__Method_GetContainer, serviceImpl.GetContainer)
          .AddMethod(__Method_PutContainerEntry, serviceImpl.PutContainerEntry)
          .AddMethod(__Method_UpdateContainerEntry, serviceImpl.UpdateContainerEntry)
          .AddMethod(__Method_GetContainerEntry, serviceImpl.GetContainerEntry)
          .AddMethod(__Method_ListContainerEntries, serviceImpl.ListContainerEntries)
          .AddMethod(__Method_SearchContainerEntries, serviceImpl.SearchContainerEntries)
          .AddMethod(__Method_DeleteContainerEntries, serviceImpl.DeleteContainerEntries)
          .AddMethod(__Method_SaveAutomationTask, serviceImpl.SaveAutomationTask)
          .AddMethod(__Method_GetAutomationTask, serviceImpl.GetAutomationTask)
          .AddMethod(__Method_ListAutomationTasks, serviceImpl.ListAutomationTasks)
          .AddMethod(__Method_DeleteAutomationTask, serviceImpl.DeleteAutomationTask)
          .AddMethod(__Method_ListDueAutomationTasks, serviceImpl.ListDueAutomationTasks)
          .AddMethod(__Method_EnsureAutomationTimeline, serviceImpl.EnsureAutomationTimeline)
          .AddMethod(__Method_AdvanceAutomationTask, serviceImpl.AdvanceAutomationTask)
          .AddMethod(__Method_RecordAutomationRun, serviceImpl.RecordAutomationRun)
          .AddMethod(__Method_ListAutomationRuns, serviceImpl.ListAutomationRuns)
          .AddMethod(__Method_CreateApiDiff, serviceImpl.CreateApiDiff)
          .AddMethod(__Method_GetApiDiff, serviceImpl.GetApiDiff)
          .AddMethod(__Method_ListApiDiffEntries, serviceImpl.ListApiDiffEntries)
          .AddMethod(__Method_AddApiDiffEntry, serviceImpl.AddApiDiffEntry)
          .AddMethod(__Method_RemoveApiDiffEntry, serviceImpl.RemoveApiDiffEntry)
          .AddMethod(__Method_ReorderApiDiffEntries, serviceImpl.ReorderApiDiffEntries)
          .AddMethod(__Method_UpdateApiDiffEntryResult, serviceImpl.UpdateApiDiffEntryResult)
          .AddMethod(__Method_GetFacts, serviceImpl.GetFacts)
          .AddMethod(__Method_UpsertFacts, serviceImpl.UpsertFacts)
          .AddMethod(__Method_DeleteFacts, serviceImpl.DeleteFacts)
          .AddMethod(__Method_GetGlobalContext, serviceImpl.GetGlobalContext)
          .AddMethod(__Method_UpsertGlobalContext, serviceImpl.UpsertGlobalContext)
          .AddMethod(__Method_CreateCodeRepository, serviceImpl.CreateCodeRepository)
          .AddMethod(__Method_GetCodeRepository, serviceImpl.GetCodeRepository)
          .AddMethod(__Method_ListCodeRepositories, serviceImpl.ListCodeRepositories)
          .AddMethod(__Method_UpdateCodeRepository, serviceImpl.UpdateCodeRepository)
          .AddMethod(__Method_DeleteCodeRepository, serviceImpl.DeleteCodeRepository)
          .AddMethod(__Method_SetCodeRepositoryCredentialedService, serviceImpl.SetCodeRepositoryCredentialedService)
          .AddMethod(__Method_CreateCodeWorkspace, serviceImpl.CreateCodeWorkspace)
          .AddMethod(__Method_GetCodeWorkspace, serviceImpl.GetCodeWorkspace)
          .AddMethod(__Method_ListCodeWorkspaces, serviceImpl.ListCodeWorkspaces)
          .AddMethod(__Method_UpdateCodeWorkspace, serviceImpl.UpdateCodeWorkspace)
          .AddMethod(__Method_RequestDeleteCodeWorkspace, serviceImpl.RequestDeleteCodeWorkspace)
          .AddMethod(__Method_ListPendingDeleteCodeWorkspaces, serviceImpl.ListPendingDeleteCodeWorkspaces)
          .AddMethod(__Method_ConfirmCodeWorkspaceDeleted, serviceImpl.ConfirmCodeWorkspaceDeleted)
          .AddMethod(__Method_ClaimCodeWorkspaceLease, serviceImpl.ClaimCodeWorkspaceLease)
          .AddMethod(__Method_RenewCodeWorkspaceLease, serviceImpl.RenewCodeWorkspaceLease)
          .AddMethod(__Method_ReleaseCodeWorkspaceLease, serviceImpl.ReleaseCodeWorkspaceLease)
          .AddMethod(__Method_SetCodeWorkspaceInstalledPackages, serviceImpl.SetCodeWorkspaceInstalledPackages)
          .AddMethod(__Method_UpdateCodeWorkspaceStatus, serviceImpl.UpdateCodeWorkspaceStatus)
          .Build();
    }
    #endregion

  }
}
#endregion
