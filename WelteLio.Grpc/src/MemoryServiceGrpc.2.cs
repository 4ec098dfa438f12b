#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace WelteLio.Grpc {
  public static partial class MemoryServiceGrpc
  {
    /// <summary>
    /// The GeneratedCode attribute names the tool and gives a null version, which lets analyzers
    /// and coverage tools treat BindService as tool-produced and skip it; any hand edits here are
    /// lost the next time the tool rewrites the class, so changes belong in the service definition
    /// instead.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    public static void BindService(grpc::ServiceBinderBase serviceBinder, global::WelteLio.Grpc.MemoryServiceGrpc.MemoryServiceGrpcBase serviceImpl)
    {
      // Each line follows one pattern: if serviceImpl is null, the conditional yields null and the
      // binder receives only the descriptor; otherwise a UnaryServerMethod delegate is built from
      // the instance method. Because CreateTimeline and its siblings are members of the base
      // class, a subclass override is what the delegate invokes, bound to this specific
      // serviceImpl object for the life of the registration.
      serviceBinder.AddMethod(__Method_CreateTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcCreateTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(serviceImpl.CreateTimeline));
      // The delegate's type arguments must match the descriptor's request and response types
      // exactly, or the AddMethod overload fails to compile; here CreateTimeline,
      // CreateParallelTimeline, RenameTimeline, GetTimelineById, GetMainTimeline and
      // EnsureAutomationTimeline all share GrpcTimelineResponse, so a change to that message
      // reaches all six handlers at once.
      serviceBinder.AddMethod(__Method_CreateParallelTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcCreateParallelTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(serviceImpl.CreateParallelTimeline));
      serviceBinder.AddMethod(__Method_DestroyTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcDestroyTimelineRequest, global::WelteLio.Grpc.GrpcDestroyTimelineResponse>(serviceImpl.DestroyTimeline));
      serviceBinder.AddMethod(__Method_RenameTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcRenameTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(serviceImpl.RenameTimeline));
      serviceBinder.AddMethod(__Method_GetTimelineById, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetTimelineByIdRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(serviceImpl.GetTimelineById));
      serviceBinder.AddMethod(__Method_GetMainTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetMainTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(serviceImpl.GetMainTimeline));
      // GetTimelinesByUserId is the only timeline call answering with the plural
      // GrpcTimelinesResponse, so it is the one to change if a list of timelines needs paging or
      // extra fields.
      serviceBinder.AddMethod(__Method_GetTimelinesByUserId, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetTimelinesByUserIdRequest, global::WelteLio.Grpc.GrpcTimelinesResponse>(serviceImpl.GetTimelinesByUserId));
      // GetMessages, GetSummarizedMessages and StoreMessages all return GrpcMessagesResponse,
      // while GetMessageById uses the singular GrpcMessageResponse; a store call therefore answers
      // with the same list shape a read returns.
      serviceBinder.AddMethod(__Method_GetMessageById, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetMessageByIdRequest, global::WelteLio.Grpc.GrpcMessageResponse>(serviceImpl.GetMessageById));
      serviceBinder.AddMethod(__Method_GetMessages, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse>(serviceImpl.GetMessages));
      serviceBinder.AddMethod(__Method_GetSummarizedMessages, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetSummarizedMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse>(serviceImpl.GetSummarizedMessages));
      serviceBinder.AddMethod(__Method_StoreMessages, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcStoreMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse>(serviceImpl.StoreMessages));
      // The three user calls share GrpcUserResponse but take distinct request types, so
      // GetUserById and GetUserByUserId are separate routes on the wire even though both look up
      // one user.
      serviceBinder.AddMethod(__Method_StoreUserByUserId, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcStoreUserByUserIdRequest, global::WelteLio.Grpc.GrpcUserResponse>(serviceImpl.StoreUserByUserId));
      serviceBinder.AddMethod(__Method_GetUserById, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetUserByIdRequest, global::WelteLio.Grpc.GrpcUserResponse>(serviceImpl.GetUserById));
      serviceBinder.AddMethod(__Method_GetUserByUserId, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetUserByUserIdRequest, global::WelteLio.Grpc.GrpcUserResponse>(serviceImpl.GetUserByUserId));
      // GetContextByUserId returns one GrpcContextResponse, whereas GetUserContexts returns the
      // plural GrpcContextsResponse; the two differ only in request and response types at this
      // layer, so any rule about how many contexts a user may have lives in the implementation,
      // not in the binding.
      serviceBinder.AddMethod(__Method_GetContextByUserId, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetContextByUserIdRequest, global::WelteLio.Grpc.GrpcContextResponse>(serviceImpl.GetContextByUserId));
      serviceBinder.AddMethod(__Method_GetUserContexts, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetUserContextsRequest, global::WelteLio.Grpc.GrpcContextsResponse>(serviceImpl.GetUserContexts));
      // Snippet reads by key and snippet writes use different response messages, and deletion by
      // timeline answers with GrpcDeleteSnippetsResponse rather than a snippet list, so a caller
      // of DeleteSnippetsByTimeline gets back whatever that message carries, not the removed
      // snippets themselves.
      serviceBinder.AddMethod(__Method_GetSnippetByKey, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetSnippetByKeyRequest, global::WelteLio.Grpc.GrpcSnippetResponse>(serviceImpl.GetSnippetByKey));
      serviceBinder.AddMethod(__Method_StoreSnippets, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcStoreSnippetsRequest, global::WelteLio.Grpc.GrpcSnippetsResponse>(serviceImpl.StoreSnippets));
      serviceBinder.AddMethod(__Method_DeleteSnippetsByTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcDeleteSnippetsByTimelineRequest, global::WelteLio.Grpc.GrpcDeleteSnippetsResponse>(serviceImpl.DeleteSnippetsByTimeline));
      // GetToolResultsByMessageId, SearchToolResults and StoreToolResults all return
      // GrpcToolResultsResponse, so a client can parse a lookup, a search and a store result with
      // one message type; only GetToolResultById uses the singular response.
      serviceBinder.AddMethod(__Method_GetToolResultById, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetToolResultByIdRequest, global::WelteLio.Grpc.GrpcToolResultResponse>(serviceImpl.GetToolResultById));
      serviceBinder.AddMethod(__Method_GetToolResultsByMessageId, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetToolResultsByMessageIdRequest, global::WelteLio.Grpc.GrpcToolResultsResponse>(serviceImpl.GetToolResultsByMessageId));
      serviceBinder.AddMethod(__Method_SearchToolResults, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcSearchToolResultsRequest, global::WelteLio.Grpc.GrpcToolResultsResponse>(serviceImpl.SearchToolResults));
      serviceBinder.AddMethod(__Method_StoreToolResults, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcStoreToolResultsRequest, global::WelteLio.Grpc.GrpcToolResultsResponse>(serviceImpl.StoreToolResults));
      // CreateContainer and GetContainer share GrpcContainerResponse; PutContainerEntry,
      // UpdateContainerEntry and GetContainerEntry share GrpcContainerEntryResponse;
      // ListContainerEntries and SearchContainerEntries share the plural entries response. Each of
      // these is still its own RPC, because every line binds a separate descriptor to a separate
      // handler.
      serviceBinder.AddMethod(__Method_CreateContainer, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcCreateContainerRequest, global::WelteLio.Grpc.GrpcContainerResponse>(serviceImpl.CreateContainer));
      serviceBinder.AddMethod(__Method_GetContainer, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetContainerRequest, global::WelteLio.Grpc.GrpcContainerResponse>(serviceImpl.GetContainer));
      serviceBinder.AddMethod(__Method_PutContainerEntry, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcPutContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse>(serviceImpl.PutContainerEntry));
      serviceBinder.AddMethod(__Method_UpdateContainerEntry, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpdateContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse>(serviceImpl.UpdateContainerEntry));
      serviceBinder.AddMethod(__Method_GetContainerEntry, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse>(serviceImpl.GetContainerEntry));
      serviceBinder.AddMethod(__Method_ListContainerEntries, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListContainerEntriesRequest, global::WelteLio.Grpc.GrpcContainerEntriesResponse>(serviceImpl.ListContainerEntries));
      serviceBinder.AddMethod(__Method_SearchContainerEntries, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcSearchContainerEntriesRequest, global::WelteLio.Grpc.GrpcContainerEntriesResponse>(serviceImpl.SearchContainerEntries));
      serviceBinder.AddMethod(__Method_DeleteContainerEntries, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcDeleteContainerEntriesRequest, global::WelteLio.Grpc.GrpcDeleteContainerEntriesResponse>(serviceImpl.DeleteContainerEntries));
      // GetAutomationTask and DeleteAutomationTask both take GrpcAutomationTaskRefRequest, so a
      // change to that request message alters the input of both calls together, while their
      // responses differ: the full task for the read and GrpcDeleteAutomationTaskResponse for the
      // delete.
      serviceBinder.AddMethod(__Method_SaveAutomationTask, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcSaveAutomationTaskRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse>(serviceImpl.SaveAutomationTask));
      serviceBinder.AddMethod(__Method_GetAutomationTask, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse>(serviceImpl.GetAutomationTask));
      serviceBinder.AddMethod(__Method_ListAutomationTasks, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListAutomationTasksRequest, global::WelteLio.Grpc.GrpcAutomationTasksResponse>(serviceImpl.ListAutomationTasks));
      serviceBinder.AddMethod(__Method_DeleteAutomationTask, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest, global::WelteLio.Grpc.GrpcDeleteAutomationTaskResponse>(serviceImpl.DeleteAutomationTask));
      // ListDueAutomationTasks reuses GrpcAutomationTasksResponse from ListAutomationTasks, so
      // both listings return the same shape; which tasks count as due is decided entirely inside
      // the handler.
      serviceBinder.AddMethod(__Method_ListDueAutomationTasks, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListDueAutomationTasksRequest, global::WelteLio.Grpc.GrpcAutomationTasksResponse>(serviceImpl.ListDueAutomationTasks));
      serviceBinder.AddMethod(__Method_EnsureAutomationTimeline, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcEnsureAutomationTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(serviceImpl.EnsureAutomationTimeline));
      // AdvanceAutomationTask returns the task itself, while RecordAutomationRun returns a single
      // GrpcAutomationRunResponse and ListAutomationRuns the plural runs response.
      serviceBinder.AddMethod(__Method_AdvanceAutomationTask, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcAdvanceAutomationTaskRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse>(serviceImpl.AdvanceAutomationTask));
      serviceBinder.AddMethod(__Method_RecordAutomationRun, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcRecordAutomationRunRequest, global::WelteLio.Grpc.GrpcAutomationRunResponse>(serviceImpl.RecordAutomationRun));
      serviceBinder.AddMethod(__Method_ListAutomationRuns, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListAutomationRunsRequest, global::WelteLio.Grpc.GrpcAutomationRunsResponse>(serviceImpl.ListAutomationRuns));
      // RemoveApiDiffEntry, ReorderApiDiffEntries and UpdateApiDiffEntryResult all answer with
      // GrpcApiDiffEntryFoundResponse instead of the entry itself, unlike AddApiDiffEntry, which
      // returns GrpcApiDiffEntryResponse; a client of the three mutating calls receives that
      // found-style message, not the updated entry.
      serviceBinder.AddMethod(__Method_CreateApiDiff, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcCreateApiDiffRequest, global::WelteLio.Grpc.GrpcApiDiffResponse>(serviceImpl.CreateApiDiff));
      serviceBinder.AddMethod(__Method_GetApiDiff, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetApiDiffRequest, global::WelteLio.Grpc.GrpcApiDiffResponse>(serviceImpl.GetApiDiff));
      serviceBinder.AddMethod(__Method_ListApiDiffEntries, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListApiDiffEntriesRequest, global::WelteLio.Grpc.GrpcApiDiffEntriesResponse>(serviceImpl.ListApiDiffEntries));
      serviceBinder.AddMethod(__Method_AddApiDiffEntry, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcAddApiDiffEntryRequest, global::WelteLio.Grpc.GrpcApiDiffEntryResponse>(serviceImpl.AddApiDiffEntry));
      serviceBinder.AddMethod(__Method_RemoveApiDiffEntry, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcRemoveApiDiffEntryRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse>(serviceImpl.RemoveApiDiffEntry));
      serviceBinder.AddMethod(__Method_ReorderApiDiffEntries, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcReorderApiDiffEntriesRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse>(serviceImpl.ReorderApiDiffEntries));
      serviceBinder.AddMethod(__Method_UpdateApiDiffEntryResult, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpdateApiDiffEntryResultRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse>(serviceImpl.UpdateApiDiffEntryResult));
      // GetFacts and UpsertFacts share GrpcFactsResponse, so an upsert answers in the same form as
      // a read, while DeleteFacts has its own response type.
      serviceBinder.AddMethod(__Method_GetFacts, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetFactsRequest, global::WelteLio.Grpc.GrpcFactsResponse>(serviceImpl.GetFacts));
      serviceBinder.AddMethod(__Method_UpsertFacts, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpsertFactsRequest, global::WelteLio.Grpc.GrpcFactsResponse>(serviceImpl.UpsertFacts));
      serviceBinder.AddMethod(__Method_DeleteFacts, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcDeleteFactsRequest, global::WelteLio.Grpc.GrpcDeleteFactsResponse>(serviceImpl.DeleteFacts));
      // The global context has only a read and an upsert bound here, both returning
      // GrpcGlobalContextResponse, and no separate create or delete call is registered for it.
      serviceBinder.AddMethod(__Method_GetGlobalContext, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetGlobalContextRequest, global::WelteLio.Grpc.GrpcGlobalContextResponse>(serviceImpl.GetGlobalContext));
      serviceBinder.AddMethod(__Method_UpsertGlobalContext, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpsertGlobalContextRequest, global::WelteLio.Grpc.GrpcGlobalContextResponse>(serviceImpl.UpsertGlobalContext));
      // Create, get, update and SetCodeRepositoryCredentialedService all return
      // GrpcCodeRepositoryResponse, so setting the credentialed service answers with the same
      // repository message as an ordinary update; only listing and deletion have their own
      // response types.
      serviceBinder.AddMethod(__Method_CreateCodeRepository, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcCreateCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(serviceImpl.CreateCodeRepository));
      serviceBinder.AddMethod(__Method_GetCodeRepository, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(serviceImpl.GetCodeRepository));
      serviceBinder.AddMethod(__Method_ListCodeRepositories, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListCodeRepositoriesRequest, global::WelteLio.Grpc.GrpcCodeRepositoriesResponse>(serviceImpl.ListCodeRepositories));
      serviceBinder.AddMethod(__Method_UpdateCodeRepository, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpdateCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(serviceImpl.UpdateCodeRepository));
      serviceBinder.AddMethod(__Method_DeleteCodeRepository, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcDeleteCodeRepositoryRequest, global::WelteLio.Grpc.GrpcDeleteCodeRepositoryResponse>(serviceImpl.DeleteCodeRepository));
      serviceBinder.AddMethod(__Method_SetCodeRepositoryCredentialedService, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcSetCodeRepositoryCredentialedServiceRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(serviceImpl.SetCodeRepositoryCredentialedService));
      // CreateCodeWorkspace, GetCodeWorkspace and UpdateCodeWorkspace return the workspace
      // message, while deletion is split across calls: RequestDeleteCodeWorkspace answers with the
      // OK response, ListPendingDeleteCodeWorkspaces reuses the list response, and
      // ConfirmCodeWorkspaceDeleted answers with the OK response again.
      serviceBinder.AddMethod(__Method_CreateCodeWorkspace, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcCreateCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse>(serviceImpl.CreateCodeWorkspace));
      serviceBinder.AddMethod(__Method_GetCodeWorkspace, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcGetCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse>(serviceImpl.GetCodeWorkspace));
      serviceBinder.AddMethod(__Method_ListCodeWorkspaces, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListCodeWorkspacesRequest, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse>(serviceImpl.ListCodeWorkspaces));
      serviceBinder.AddMethod(__Method_UpdateCodeWorkspace, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse>(serviceImpl.UpdateCodeWorkspace));
      serviceBinder.AddMethod(__Method_RequestDeleteCodeWorkspace, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcRequestDeleteCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.RequestDeleteCodeWorkspace));
      serviceBinder.AddMethod(__Method_ListPendingDeleteCodeWorkspaces, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcListPendingDeleteCodeWorkspacesRequest, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse>(serviceImpl.ListPendingDeleteCodeWorkspaces));
      serviceBinder.AddMethod(__Method_ConfirmCodeWorkspaceDeleted, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcConfirmCodeWorkspaceDeletedRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.ConfirmCodeWorkspaceDeleted));
      // ClaimCodeWorkspaceLease, RenewCodeWorkspaceLease and ReleaseCodeWorkspaceLease each take
      // their own request but share GrpcCodeWorkspaceOkResponse, so at this layer the three lease
      // steps differ only by request type; any required claim, renew, release order is enforced by
      // the implementation, not by the binding.
      serviceBinder.AddMethod(__Method_ClaimCodeWorkspaceLease, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcClaimCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.ClaimCodeWorkspaceLease));
      serviceBinder.AddMethod(__Method_RenewCodeWorkspaceLease, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcRenewCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.RenewCodeWorkspaceLease));
      serviceBinder.AddMethod(__Method_ReleaseCodeWorkspaceLease, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcReleaseCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.ReleaseCodeWorkspaceLease));
      // The last two registrations also answer with GrpcCodeWorkspaceOkResponse, as do all seven
      // calls from RequestDeleteCodeWorkspace onward except the pending-delete listing, so adding
      // another workspace call here means adding a descriptor field, a handler in the base class
      // and one more AddMethod line in this same pattern.
      serviceBinder.AddMethod(__Method_SetCodeWorkspaceInstalledPackages, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcSetCodeWorkspaceInstalledPackagesRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.SetCodeWorkspaceInstalledPackages));
      serviceBinder.AddMethod(__Method_UpdateCodeWorkspaceStatus, serviceImpl == null ? null : new grpc::UnaryServerMethod<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceStatusRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(serviceImpl.UpdateCodeWorkspaceStatus));
    }

  }
}
#endregion
