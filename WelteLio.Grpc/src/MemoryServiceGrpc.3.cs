#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace WelteLio.Grpc;

public static partial class MemoryServiceGrpc
{
    /// <summary>
    /// Combined with each method name to form the call path, e.g.
    /// "/weltelio.grpc.MemoryServiceGrpc/CreateTimeline". Client and server must use the same
    /// string, so renaming it breaks every call between peers that disagree.
    /// </summary>
    static readonly string __ServiceName = "weltelio.grpc.MemoryServiceGrpc";

    /// <summary>
    /// Turns GrpcCreateTimelineRequest into bytes and back for CreateTimeline, its only user. The
    /// lambda reads Parser each time a message arrives, not when the field is set. The Parser named
    /// here must belong to the same type as the Marshaller's type argument.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCreateTimelineRequest> __Marshaller_weltelio_grpc_GrpcCreateTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCreateTimelineRequest.Parser));
    /// <summary>
    /// GrpcTimelineResponse has the most users of any marshaller in this file. Six methods send it:
    /// CreateTimeline, CreateParallelTimeline, RenameTimeline, GetTimelineById, GetMainTimeline and
    /// EnsureAutomationTimeline. Changing its message type changes the reply of all six at once.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcTimelineResponse> __Marshaller_weltelio_grpc_GrpcTimelineResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcTimelineResponse.Parser));
    /// <summary>
    /// Request side of CreateParallelTimeline. Its reply goes through the same timeline response
    /// marshaller as plain CreateTimeline, so both creation calls hand back one message shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCreateParallelTimelineRequest> __Marshaller_weltelio_grpc_GrpcCreateParallelTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCreateParallelTimelineRequest.Parser));
    /// <summary>
    /// Request for DestroyTimeline. Unlike the other timeline calls, its reply is not the shared
    /// timeline response but a type of its own, declared just below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDestroyTimelineRequest> __Marshaller_weltelio_grpc_GrpcDestroyTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDestroyTimelineRequest.Parser));
    /// <summary>
    /// Reply of DestroyTimeline and of no other method here. It is kept apart from
    /// GrpcTimelineResponse, so a destroy result never has to look like a timeline.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDestroyTimelineResponse> __Marshaller_weltelio_grpc_GrpcDestroyTimelineResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDestroyTimelineResponse.Parser));
    /// <summary>
    /// Request for RenameTimeline, whose reply is the full GrpcTimelineResponse rather than a bare
    /// acknowledgement.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcRenameTimelineRequest> __Marshaller_weltelio_grpc_GrpcRenameTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcRenameTimelineRequest.Parser));
    /// <summary>
    /// Request type for GetTimelineById. Only that method decodes incoming bytes with this Parser.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetTimelineByIdRequest> __Marshaller_weltelio_grpc_GrpcGetTimelineByIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetTimelineByIdRequest.Parser));
    /// <summary>
    /// Request for GetMainTimeline. This type is separate from the by-id request even though both
    /// lookups answer with GrpcTimelineResponse. Because each Method is typed, a client cannot pass
    /// one request where the other is expected without a compile error.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetMainTimelineRequest> __Marshaller_weltelio_grpc_GrpcGetMainTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetMainTimelineRequest.Parser));
    /// <summary>
    /// Request for GetTimelinesByUserId, the only call here that answers with the plural timelines
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetTimelinesByUserIdRequest> __Marshaller_weltelio_grpc_GrpcGetTimelinesByUserIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetTimelinesByUserIdRequest.Parser));
    /// <summary>
    /// Plural timelines reply. Only GetTimelinesByUserId uses it, so a change to its type affects
    /// that single call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcTimelinesResponse> __Marshaller_weltelio_grpc_GrpcTimelinesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcTimelinesResponse.Parser));
    /// <summary>
    /// Request for GetMessageById. The singular message response below is used by no other call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetMessageByIdRequest> __Marshaller_weltelio_grpc_GrpcGetMessageByIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetMessageByIdRequest.Parser));
    /// <summary>
    /// Singular message reply, sent only by GetMessageById. The list-style message calls use
    /// GrpcMessagesResponse instead.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcMessageResponse> __Marshaller_weltelio_grpc_GrpcMessageResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcMessageResponse.Parser));
    /// <summary>
    /// Request for GetMessages, decoded with GrpcGetMessagesRequest.Parser each time a call
    /// arrives.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetMessagesRequest> __Marshaller_weltelio_grpc_GrpcGetMessagesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetMessagesRequest.Parser));
    /// <summary>
    /// GrpcMessagesResponse is shared by three calls: GetMessages, GetSummarizedMessages and
    /// StoreMessages. The write call returns the same shape as the two reads, so a change to this
    /// type touches reading and storing alike.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcMessagesResponse> __Marshaller_weltelio_grpc_GrpcMessagesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcMessagesResponse.Parser));
    /// <summary>
    /// Request for GetSummarizedMessages. It has its own type, but its reply reuses the plain
    /// messages response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetSummarizedMessagesRequest> __Marshaller_weltelio_grpc_GrpcGetSummarizedMessagesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetSummarizedMessagesRequest.Parser));
    /// <summary>
    /// Request for StoreMessages, whose reply is the same GrpcMessagesResponse that the read calls
    /// return.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcStoreMessagesRequest> __Marshaller_weltelio_grpc_GrpcStoreMessagesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcStoreMessagesRequest.Parser));
    /// <summary>
    /// Request for StoreUserByUserId. That call answers with the shared user response declared
    /// next.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcStoreUserByUserIdRequest> __Marshaller_weltelio_grpc_GrpcStoreUserByUserIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcStoreUserByUserIdRequest.Parser));
    /// <summary>
    /// GrpcUserResponse is the reply of StoreUserByUserId, GetUserById and GetUserByUserId, so the
    /// store call and both lookups share one reply shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUserResponse> __Marshaller_weltelio_grpc_GrpcUserResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUserResponse.Parser));
    /// <summary>
    /// Request for GetUserById. It is a different type from the GetUserByUserId request below, so
    /// the two lookups cannot be swapped on a typed client.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetUserByIdRequest> __Marshaller_weltelio_grpc_GrpcGetUserByIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetUserByIdRequest.Parser));
    /// <summary>
    /// Request for GetUserByUserId, decoded by its own Parser even though its reply is the shared
    /// user response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetUserByUserIdRequest> __Marshaller_weltelio_grpc_GrpcGetUserByUserIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetUserByUserIdRequest.Parser));
    /// <summary>
    /// Request for GetContextByUserId, the only call that returns the singular context response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetContextByUserIdRequest> __Marshaller_weltelio_grpc_GrpcGetContextByUserIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetContextByUserIdRequest.Parser));
    /// <summary>
    /// Singular context reply, used only by GetContextByUserId.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContextResponse> __Marshaller_weltelio_grpc_GrpcContextResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContextResponse.Parser));
    /// <summary>
    /// Request for GetUserContexts, which returns the plural contexts response rather than a single
    /// context.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetUserContextsRequest> __Marshaller_weltelio_grpc_GrpcGetUserContextsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetUserContextsRequest.Parser));
    /// <summary>
    /// Plural contexts reply, used only by GetUserContexts.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContextsResponse> __Marshaller_weltelio_grpc_GrpcContextsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContextsResponse.Parser));
    /// <summary>
    /// Request for GetSnippetByKey. It is the only call here that returns a single snippet.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetSnippetByKeyRequest> __Marshaller_weltelio_grpc_GrpcGetSnippetByKeyRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetSnippetByKeyRequest.Parser));
    /// <summary>
    /// Singular snippet reply, sent only by GetSnippetByKey.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSnippetResponse> __Marshaller_weltelio_grpc_GrpcSnippetResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSnippetResponse.Parser));
    /// <summary>
    /// Request for StoreSnippets, which answers with the plural snippets response declared next.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcStoreSnippetsRequest> __Marshaller_weltelio_grpc_GrpcStoreSnippetsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcStoreSnippetsRequest.Parser));
    /// <summary>
    /// Plural snippets reply. In this file only StoreSnippets sends it, and no call here lists
    /// snippets with it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSnippetsResponse> __Marshaller_weltelio_grpc_GrpcSnippetsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSnippetsResponse.Parser));
    /// <summary>
    /// Request for DeleteSnippetsByTimeline. It is the only snippet call whose request names a
    /// timeline rather than a key.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteSnippetsByTimelineRequest> __Marshaller_weltelio_grpc_GrpcDeleteSnippetsByTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteSnippetsByTimelineRequest.Parser));
    /// <summary>
    /// Reply of DeleteSnippetsByTimeline, a type of its own rather than the snippets response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteSnippetsResponse> __Marshaller_weltelio_grpc_GrpcDeleteSnippetsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteSnippetsResponse.Parser));
    /// <summary>
    /// Request for GetToolResultById. That call answers with the singular tool result response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetToolResultByIdRequest> __Marshaller_weltelio_grpc_GrpcGetToolResultByIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetToolResultByIdRequest.Parser));
    /// <summary>
    /// Singular tool result reply, sent only by GetToolResultById.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcToolResultResponse> __Marshaller_weltelio_grpc_GrpcToolResultResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcToolResultResponse.Parser));
    /// <summary>
    /// Request for GetToolResultsByMessageId, one of three calls that answer with the plural tool
    /// results response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetToolResultsByMessageIdRequest> __Marshaller_weltelio_grpc_GrpcGetToolResultsByMessageIdRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetToolResultsByMessageIdRequest.Parser));
    /// <summary>
    /// GrpcToolResultsResponse is shared by GetToolResultsByMessageId, SearchToolResults and
    /// StoreToolResults. Lookup, search and store therefore return one message shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcToolResultsResponse> __Marshaller_weltelio_grpc_GrpcToolResultsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcToolResultsResponse.Parser));
    /// <summary>
    /// Request for SearchToolResults, decoded with its own Parser. Its reply goes through the
    /// shared tool results marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSearchToolResultsRequest> __Marshaller_weltelio_grpc_GrpcSearchToolResultsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSearchToolResultsRequest.Parser));
    /// <summary>
    /// Request for StoreToolResults. Like the two read calls, it answers with
    /// GrpcToolResultsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcStoreToolResultsRequest> __Marshaller_weltelio_grpc_GrpcStoreToolResultsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcStoreToolResultsRequest.Parser));
    /// <summary>
    /// Request for CreateContainer. Its reply is the container response that GetContainer also
    /// returns.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCreateContainerRequest> __Marshaller_weltelio_grpc_GrpcCreateContainerRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCreateContainerRequest.Parser));
    /// <summary>
    /// GrpcContainerResponse is the reply of both CreateContainer and GetContainer, so creating a
    /// container returns the same shape as reading one back.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContainerResponse> __Marshaller_weltelio_grpc_GrpcContainerResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContainerResponse.Parser));
    /// <summary>
    /// Request for GetContainer, a separate type from the create request even though the replies
    /// match.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetContainerRequest> __Marshaller_weltelio_grpc_GrpcGetContainerRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetContainerRequest.Parser));
    /// <summary>
    /// Request for PutContainerEntry, one of three entry calls that return a single entry.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcPutContainerEntryRequest> __Marshaller_weltelio_grpc_GrpcPutContainerEntryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcPutContainerEntryRequest.Parser));
    /// <summary>
    /// GrpcContainerEntryResponse is shared by PutContainerEntry, UpdateContainerEntry and
    /// GetContainerEntry. A change to it alters the replies of all three.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContainerEntryResponse> __Marshaller_weltelio_grpc_GrpcContainerEntryResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContainerEntryResponse.Parser));
    /// <summary>
    /// Request for UpdateContainerEntry. It is distinct from the put request, but its reply is the
    /// same single-entry response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpdateContainerEntryRequest> __Marshaller_weltelio_grpc_GrpcUpdateContainerEntryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpdateContainerEntryRequest.Parser));
    /// <summary>
    /// Request for GetContainerEntry, the read-only call among the three single-entry calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetContainerEntryRequest> __Marshaller_weltelio_grpc_GrpcGetContainerEntryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetContainerEntryRequest.Parser));
    /// <summary>
    /// Request for ListContainerEntries, which answers with the plural entries response that
    /// searching also uses.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListContainerEntriesRequest> __Marshaller_weltelio_grpc_GrpcListContainerEntriesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListContainerEntriesRequest.Parser));
    /// <summary>
    /// GrpcContainerEntriesResponse is the reply of ListContainerEntries and
    /// SearchContainerEntries, so listing and searching return one collection shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcContainerEntriesResponse> __Marshaller_weltelio_grpc_GrpcContainerEntriesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcContainerEntriesResponse.Parser));
    /// <summary>
    /// Request for SearchContainerEntries. It is decoded by its own Parser, but its reply goes
    /// through the shared entries marshaller above.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSearchContainerEntriesRequest> __Marshaller_weltelio_grpc_GrpcSearchContainerEntriesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSearchContainerEntriesRequest.Parser));
    /// <summary>
    /// Request for DeleteContainerEntries. The reply type is separate from every other container
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteContainerEntriesRequest> __Marshaller_weltelio_grpc_GrpcDeleteContainerEntriesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteContainerEntriesRequest.Parser));
    /// <summary>
    /// Reply of DeleteContainerEntries, used by no other call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteContainerEntriesResponse> __Marshaller_weltelio_grpc_GrpcDeleteContainerEntriesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteContainerEntriesResponse.Parser));
    /// <summary>
    /// Request for SaveAutomationTask. It answers with the single automation task response shared
    /// with the get and advance calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSaveAutomationTaskRequest> __Marshaller_weltelio_grpc_GrpcSaveAutomationTaskRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSaveAutomationTaskRequest.Parser));
    /// <summary>
    /// GrpcAutomationTaskResponse is the reply of SaveAutomationTask, GetAutomationTask and
    /// AdvanceAutomationTask. Saving, reading and advancing a task all return the same shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationTaskResponse> __Marshaller_weltelio_grpc_GrpcAutomationTaskResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationTaskResponse.Parser));
    /// <summary>
    /// GrpcAutomationTaskRefRequest is the only request marshaller that two methods share:
    /// GetAutomationTask and DeleteAutomationTask. The same request bytes can mean either a read or
    /// a delete. Only the method name in the call path tells the server which one is meant.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest> __Marshaller_weltelio_grpc_GrpcAutomationTaskRefRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationTaskRefRequest.Parser));
    /// <summary>
    /// Request for ListAutomationTasks, one of two calls that answer with the plural tasks
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListAutomationTasksRequest> __Marshaller_weltelio_grpc_GrpcListAutomationTasksRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListAutomationTasksRequest.Parser));
    /// <summary>
    /// GrpcAutomationTasksResponse is the reply of ListAutomationTasks and ListDueAutomationTasks,
    /// so the full list and the due list share one collection shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationTasksResponse> __Marshaller_weltelio_grpc_GrpcAutomationTasksResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationTasksResponse.Parser));
    /// <summary>
    /// Reply of DeleteAutomationTask. Its type differs from the task response that
    /// GetAutomationTask returns, even though both calls take the same request.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteAutomationTaskResponse> __Marshaller_weltelio_grpc_GrpcDeleteAutomationTaskResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteAutomationTaskResponse.Parser));
    /// <summary>
    /// Request for ListDueAutomationTasks. It is a different type from the plain list request, but
    /// both calls answer through the shared tasks marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListDueAutomationTasksRequest> __Marshaller_weltelio_grpc_GrpcListDueAutomationTasksRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListDueAutomationTasksRequest.Parser));
    /// <summary>
    /// Request for EnsureAutomationTimeline. Its reply is not an automation type but the
    /// GrpcTimelineResponse shared with the timeline calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcEnsureAutomationTimelineRequest> __Marshaller_weltelio_grpc_GrpcEnsureAutomationTimelineRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcEnsureAutomationTimelineRequest.Parser));
    /// <summary>
    /// Request for AdvanceAutomationTask, which returns the updated task through the shared task
    /// response marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAdvanceAutomationTaskRequest> __Marshaller_weltelio_grpc_GrpcAdvanceAutomationTaskRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAdvanceAutomationTaskRequest.Parser));
    /// <summary>
    /// Request for RecordAutomationRun, the only call that returns a single automation run.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcRecordAutomationRunRequest> __Marshaller_weltelio_grpc_GrpcRecordAutomationRunRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcRecordAutomationRunRequest.Parser));
    /// <summary>
    /// Singular automation run reply, sent only by RecordAutomationRun.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationRunResponse> __Marshaller_weltelio_grpc_GrpcAutomationRunResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationRunResponse.Parser));
    /// <summary>
    /// Request for ListAutomationRuns, which answers with the plural runs response declared next.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListAutomationRunsRequest> __Marshaller_weltelio_grpc_GrpcListAutomationRunsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListAutomationRunsRequest.Parser));
    /// <summary>
    /// Plural automation runs reply, used only by ListAutomationRuns.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAutomationRunsResponse> __Marshaller_weltelio_grpc_GrpcAutomationRunsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAutomationRunsResponse.Parser));
    /// <summary>
    /// Request for CreateApiDiff, whose reply is the same api diff response that GetApiDiff
    /// returns.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCreateApiDiffRequest> __Marshaller_weltelio_grpc_GrpcCreateApiDiffRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCreateApiDiffRequest.Parser));
    /// <summary>
    /// GrpcApiDiffResponse is shared by CreateApiDiff and GetApiDiff, so a created diff comes back
    /// in the same shape as a fetched one.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcApiDiffResponse> __Marshaller_weltelio_grpc_GrpcApiDiffResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcApiDiffResponse.Parser));
    /// <summary>
    /// Request for GetApiDiff, a separate type from the create request even though the replies
    /// match.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetApiDiffRequest> __Marshaller_weltelio_grpc_GrpcGetApiDiffRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetApiDiffRequest.Parser));
    /// <summary>
    /// Request for ListApiDiffEntries, which returns the plural api diff entries response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListApiDiffEntriesRequest> __Marshaller_weltelio_grpc_GrpcListApiDiffEntriesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListApiDiffEntriesRequest.Parser));
    /// <summary>
    /// Plural api diff entries reply, used only by ListApiDiffEntries.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcApiDiffEntriesResponse> __Marshaller_weltelio_grpc_GrpcApiDiffEntriesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcApiDiffEntriesResponse.Parser));
    /// <summary>
    /// Request for AddApiDiffEntry, the only call that answers with a single api diff entry.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcAddApiDiffEntryRequest> __Marshaller_weltelio_grpc_GrpcAddApiDiffEntryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcAddApiDiffEntryRequest.Parser));
    /// <summary>
    /// Singular api diff entry reply, sent only by AddApiDiffEntry. Remove, reorder and
    /// update-result answer with the found response instead.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcApiDiffEntryResponse> __Marshaller_weltelio_grpc_GrpcApiDiffEntryResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcApiDiffEntryResponse.Parser));
    /// <summary>
    /// Request for RemoveApiDiffEntry. It answers with GrpcApiDiffEntryFoundResponse rather than
    /// with an entry.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcRemoveApiDiffEntryRequest> __Marshaller_weltelio_grpc_GrpcRemoveApiDiffEntryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcRemoveApiDiffEntryRequest.Parser));
    /// <summary>
    /// GrpcApiDiffEntryFoundResponse is shared by RemoveApiDiffEntry, ReorderApiDiffEntries and
    /// UpdateApiDiffEntryResult. All three answer in the same shape, which does not carry the entry
    /// type returned by AddApiDiffEntry.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse> __Marshaller_weltelio_grpc_GrpcApiDiffEntryFoundResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse.Parser));
    /// <summary>
    /// Request for ReorderApiDiffEntries. It acts on many entries, but its reply is the same found
    /// response as removing one entry.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcReorderApiDiffEntriesRequest> __Marshaller_weltelio_grpc_GrpcReorderApiDiffEntriesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcReorderApiDiffEntriesRequest.Parser));
    /// <summary>
    /// Request for UpdateApiDiffEntryResult, the third call that answers through the found response
    /// marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpdateApiDiffEntryResultRequest> __Marshaller_weltelio_grpc_GrpcUpdateApiDiffEntryResultRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpdateApiDiffEntryResultRequest.Parser));
    /// <summary>
    /// Request for GetFacts, one of two calls that answer with GrpcFactsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetFactsRequest> __Marshaller_weltelio_grpc_GrpcGetFactsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetFactsRequest.Parser));
    /// <summary>
    /// GrpcFactsResponse is the reply of GetFacts and UpsertFacts, so an upsert returns the same
    /// shape as a read.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcFactsResponse> __Marshaller_weltelio_grpc_GrpcFactsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcFactsResponse.Parser));
    /// <summary>
    /// Request for UpsertFacts, decoded by its own Parser. Its reply goes through the shared facts
    /// marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpsertFactsRequest> __Marshaller_weltelio_grpc_GrpcUpsertFactsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpsertFactsRequest.Parser));
    /// <summary>
    /// Request for DeleteFacts. Its reply is a separate delete type rather than the facts response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteFactsRequest> __Marshaller_weltelio_grpc_GrpcDeleteFactsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteFactsRequest.Parser));
    /// <summary>
    /// Reply of DeleteFacts, used by no other call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteFactsResponse> __Marshaller_weltelio_grpc_GrpcDeleteFactsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteFactsResponse.Parser));
    /// <summary>
    /// Request for GetGlobalContext, which shares its reply type with UpsertGlobalContext.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetGlobalContextRequest> __Marshaller_weltelio_grpc_GrpcGetGlobalContextRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetGlobalContextRequest.Parser));
    /// <summary>
    /// GrpcGlobalContextResponse is the reply of GetGlobalContext and UpsertGlobalContext.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGlobalContextResponse> __Marshaller_weltelio_grpc_GrpcGlobalContextResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGlobalContextResponse.Parser));
    /// <summary>
    /// Request for UpsertGlobalContext, which returns the same global context shape as the read.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpsertGlobalContextRequest> __Marshaller_weltelio_grpc_GrpcUpsertGlobalContextRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpsertGlobalContextRequest.Parser));
    /// <summary>
    /// Request for CreateCodeRepository, one of four calls that answer with the single repository
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCreateCodeRepositoryRequest> __Marshaller_weltelio_grpc_GrpcCreateCodeRepositoryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCreateCodeRepositoryRequest.Parser));
    /// <summary>
    /// GrpcCodeRepositoryResponse is shared by CreateCodeRepository, GetCodeRepository,
    /// UpdateCodeRepository and SetCodeRepositoryCredentialedService. A change to it alters all
    /// four replies.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCodeRepositoryResponse> __Marshaller_weltelio_grpc_GrpcCodeRepositoryResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCodeRepositoryResponse.Parser));
    /// <summary>
    /// Request for GetCodeRepository. It has its own type, but its reply is the shared repository
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetCodeRepositoryRequest> __Marshaller_weltelio_grpc_GrpcGetCodeRepositoryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetCodeRepositoryRequest.Parser));
    /// <summary>
    /// Request for ListCodeRepositories, which answers with the plural repositories response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListCodeRepositoriesRequest> __Marshaller_weltelio_grpc_GrpcListCodeRepositoriesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListCodeRepositoriesRequest.Parser));
    /// <summary>
    /// Plural code repositories reply, used only by ListCodeRepositories.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCodeRepositoriesResponse> __Marshaller_weltelio_grpc_GrpcCodeRepositoriesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCodeRepositoriesResponse.Parser));
    /// <summary>
    /// Request for UpdateCodeRepository, which returns the shared single repository response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpdateCodeRepositoryRequest> __Marshaller_weltelio_grpc_GrpcUpdateCodeRepositoryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpdateCodeRepositoryRequest.Parser));
    /// <summary>
    /// Request for DeleteCodeRepository. Its reply is a separate delete type, not the repository
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteCodeRepositoryRequest> __Marshaller_weltelio_grpc_GrpcDeleteCodeRepositoryRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteCodeRepositoryRequest.Parser));
    /// <summary>
    /// Reply of DeleteCodeRepository, used by no other call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcDeleteCodeRepositoryResponse> __Marshaller_weltelio_grpc_GrpcDeleteCodeRepositoryResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcDeleteCodeRepositoryResponse.Parser));
    /// <summary>
    /// Request for SetCodeRepositoryCredentialedService. It is a narrower request than the general
    /// update, but its reply is the same repository response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSetCodeRepositoryCredentialedServiceRequest> __Marshaller_weltelio_grpc_GrpcSetCodeRepositoryCredentialedServiceRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSetCodeRepositoryCredentialedServiceRequest.Parser));
    /// <summary>
    /// Request for CreateCodeWorkspace. Its reply is the single workspace response shared with the
    /// get and update calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCreateCodeWorkspaceRequest> __Marshaller_weltelio_grpc_GrpcCreateCodeWorkspaceRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCreateCodeWorkspaceRequest.Parser));
    /// <summary>
    /// GrpcCodeWorkspaceResponse is the reply of CreateCodeWorkspace, GetCodeWorkspace and
    /// UpdateCodeWorkspace.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCodeWorkspaceResponse> __Marshaller_weltelio_grpc_GrpcCodeWorkspaceResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse.Parser));
    /// <summary>
    /// Request for GetCodeWorkspace, decoded with its own Parser.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcGetCodeWorkspaceRequest> __Marshaller_weltelio_grpc_GrpcGetCodeWorkspaceRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcGetCodeWorkspaceRequest.Parser));
    /// <summary>
    /// Request for ListCodeWorkspaces, which answers with the plural workspaces response that the
    /// pending-delete listing also uses.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListCodeWorkspacesRequest> __Marshaller_weltelio_grpc_GrpcListCodeWorkspacesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListCodeWorkspacesRequest.Parser));
    /// <summary>
    /// GrpcCodeWorkspacesResponse is the reply of ListCodeWorkspaces and
    /// ListPendingDeleteCodeWorkspaces, so both listings return one collection shape.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCodeWorkspacesResponse> __Marshaller_weltelio_grpc_GrpcCodeWorkspacesResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse.Parser));
    /// <summary>
    /// Request for UpdateCodeWorkspace, which returns the full single workspace response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceRequest> __Marshaller_weltelio_grpc_GrpcUpdateCodeWorkspaceRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceRequest.Parser));
    /// <summary>
    /// Request for RequestDeleteCodeWorkspace. Its reply is the ok response, not a workspace.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcRequestDeleteCodeWorkspaceRequest> __Marshaller_weltelio_grpc_GrpcRequestDeleteCodeWorkspaceRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcRequestDeleteCodeWorkspaceRequest.Parser));
    /// <summary>
    /// GrpcCodeWorkspaceOkResponse is sent by seven calls: RequestDeleteCodeWorkspace,
    /// ConfirmCodeWorkspaceDeleted, the claim, renew and release lease calls,
    /// SetCodeWorkspaceInstalledPackages and UpdateCodeWorkspaceStatus. A change to its type
    /// changes the reply of all seven.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse.Parser));
    /// <summary>
    /// Request for ListPendingDeleteCodeWorkspaces. It differs from the plain list request, but
    /// both calls answer through the shared workspaces marshaller.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcListPendingDeleteCodeWorkspacesRequest> __Marshaller_weltelio_grpc_GrpcListPendingDeleteCodeWorkspacesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcListPendingDeleteCodeWorkspacesRequest.Parser));
    /// <summary>
    /// Request for ConfirmCodeWorkspaceDeleted, which answers with the shared ok response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcConfirmCodeWorkspaceDeletedRequest> __Marshaller_weltelio_grpc_GrpcConfirmCodeWorkspaceDeletedRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcConfirmCodeWorkspaceDeletedRequest.Parser));
    /// <summary>
    /// Request for ClaimCodeWorkspaceLease, the first of three lease calls, all of which return the
    /// ok response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcClaimCodeWorkspaceLeaseRequest> __Marshaller_weltelio_grpc_GrpcClaimCodeWorkspaceLeaseRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcClaimCodeWorkspaceLeaseRequest.Parser));
    /// <summary>
    /// Request for RenewCodeWorkspaceLease. It has its own type apart from claim and release,
    /// though all three share a reply type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcRenewCodeWorkspaceLeaseRequest> __Marshaller_weltelio_grpc_GrpcRenewCodeWorkspaceLeaseRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcRenewCodeWorkspaceLeaseRequest.Parser));
    /// <summary>
    /// Request for ReleaseCodeWorkspaceLease, the last of the lease calls, answered with the ok
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcReleaseCodeWorkspaceLeaseRequest> __Marshaller_weltelio_grpc_GrpcReleaseCodeWorkspaceLeaseRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcReleaseCodeWorkspaceLeaseRequest.Parser));
    /// <summary>
    /// Request for SetCodeWorkspaceInstalledPackages, which answers with the ok response rather
    /// than with the updated workspace.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcSetCodeWorkspaceInstalledPackagesRequest> __Marshaller_weltelio_grpc_GrpcSetCodeWorkspaceInstalledPackagesRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcSetCodeWorkspaceInstalledPackagesRequest.Parser));
    /// <summary>
    /// Request for UpdateCodeWorkspaceStatus. This is the last marshaller, and it must stay above
    /// the Method fields below. Those fields read it during static initialization, which runs in
    /// textual order.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceStatusRequest> __Marshaller_weltelio_grpc_GrpcUpdateCodeWorkspaceStatusRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceStatusRequest.Parser));

    /// <summary>
    /// Describes the unary call "/weltelio.grpc.MemoryServiceGrpc/CreateTimeline": one
    /// GrpcCreateTimelineRequest in, one GrpcTimelineResponse out. The name string, together with
    /// the service name, forms the path that both peers must agree on, and it is case-sensitive.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcCreateTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse> __Method_CreateTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcCreateTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateTimeline",
        __Marshaller_weltelio_grpc_GrpcCreateTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcTimelineResponse);

    /// <summary>
    /// Unary CreateParallelTimeline call. Its path is
    /// "/weltelio.grpc.MemoryServiceGrpc/CreateParallelTimeline", and it answers with the same
    /// timeline response as CreateTimeline.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcCreateParallelTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse> __Method_CreateParallelTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcCreateParallelTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateParallelTimeline",
        __Marshaller_weltelio_grpc_GrpcCreateParallelTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcTimelineResponse);

    /// <summary>
    /// Unary DestroyTimeline call. It is the only timeline call that replies with
    /// GrpcDestroyTimelineResponse instead of a timeline.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcDestroyTimelineRequest, global::WelteLio.Grpc.GrpcDestroyTimelineResponse> __Method_DestroyTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcDestroyTimelineRequest, global::WelteLio.Grpc.GrpcDestroyTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DestroyTimeline",
        __Marshaller_weltelio_grpc_GrpcDestroyTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcDestroyTimelineResponse);

    /// <summary>
    /// Unary RenameTimeline call. It takes its own request type and returns the full timeline
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcRenameTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse> __Method_RenameTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcRenameTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RenameTimeline",
        __Marshaller_weltelio_grpc_GrpcRenameTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcTimelineResponse);

    /// <summary>
    /// Unary GetTimelineById call, mapping the by-id request to the shared timeline response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetTimelineByIdRequest, global::WelteLio.Grpc.GrpcTimelineResponse> __Method_GetTimelineById = new grpc::Method<global::WelteLio.Grpc.GrpcGetTimelineByIdRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetTimelineById",
        __Marshaller_weltelio_grpc_GrpcGetTimelineByIdRequest,
        __Marshaller_weltelio_grpc_GrpcTimelineResponse);

    /// <summary>
    /// Unary GetMainTimeline call. Its request type differs from GetTimelineById, so the generic
    /// arguments keep the two lookups from being mixed up.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetMainTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse> __Method_GetMainTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcGetMainTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetMainTimeline",
        __Marshaller_weltelio_grpc_GrpcGetMainTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcTimelineResponse);

    /// <summary>
    /// Unary GetTimelinesByUserId call. This is the only descriptor whose response type is
    /// GrpcTimelinesResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetTimelinesByUserIdRequest, global::WelteLio.Grpc.GrpcTimelinesResponse> __Method_GetTimelinesByUserId = new grpc::Method<global::WelteLio.Grpc.GrpcGetTimelinesByUserIdRequest, global::WelteLio.Grpc.GrpcTimelinesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetTimelinesByUserId",
        __Marshaller_weltelio_grpc_GrpcGetTimelinesByUserIdRequest,
        __Marshaller_weltelio_grpc_GrpcTimelinesResponse);

    /// <summary>
    /// Unary GetMessageById call, the only one that returns the singular message response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetMessageByIdRequest, global::WelteLio.Grpc.GrpcMessageResponse> __Method_GetMessageById = new grpc::Method<global::WelteLio.Grpc.GrpcGetMessageByIdRequest, global::WelteLio.Grpc.GrpcMessageResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetMessageById",
        __Marshaller_weltelio_grpc_GrpcGetMessageByIdRequest,
        __Marshaller_weltelio_grpc_GrpcMessageResponse);

    /// <summary>
    /// Unary GetMessages call. Its path is "/weltelio.grpc.MemoryServiceGrpc/GetMessages", and it
    /// replies with GrpcMessagesResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse> __Method_GetMessages = new grpc::Method<global::WelteLio.Grpc.GrpcGetMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetMessages",
        __Marshaller_weltelio_grpc_GrpcGetMessagesRequest,
        __Marshaller_weltelio_grpc_GrpcMessagesResponse);

    /// <summary>
    /// Unary GetSummarizedMessages call. It uses its own request type and the same messages
    /// response as GetMessages.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetSummarizedMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse> __Method_GetSummarizedMessages = new grpc::Method<global::WelteLio.Grpc.GrpcGetSummarizedMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSummarizedMessages",
        __Marshaller_weltelio_grpc_GrpcGetSummarizedMessagesRequest,
        __Marshaller_weltelio_grpc_GrpcMessagesResponse);

    /// <summary>
    /// Unary StoreMessages call. Even though it is a write, it replies through the same messages
    /// response marshaller as the two read calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcStoreMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse> __Method_StoreMessages = new grpc::Method<global::WelteLio.Grpc.GrpcStoreMessagesRequest, global::WelteLio.Grpc.GrpcMessagesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "StoreMessages",
        __Marshaller_weltelio_grpc_GrpcStoreMessagesRequest,
        __Marshaller_weltelio_grpc_GrpcMessagesResponse);

    /// <summary>
    /// Unary StoreUserByUserId call, returning the shared user response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcStoreUserByUserIdRequest, global::WelteLio.Grpc.GrpcUserResponse> __Method_StoreUserByUserId = new grpc::Method<global::WelteLio.Grpc.GrpcStoreUserByUserIdRequest, global::WelteLio.Grpc.GrpcUserResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "StoreUserByUserId",
        __Marshaller_weltelio_grpc_GrpcStoreUserByUserIdRequest,
        __Marshaller_weltelio_grpc_GrpcUserResponse);

    /// <summary>
    /// Unary GetUserById call. Its request type is GrpcGetUserByIdRequest, which differs from
    /// GetUserByUserId's, but the reply is the same user response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetUserByIdRequest, global::WelteLio.Grpc.GrpcUserResponse> __Method_GetUserById = new grpc::Method<global::WelteLio.Grpc.GrpcGetUserByIdRequest, global::WelteLio.Grpc.GrpcUserResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetUserById",
        __Marshaller_weltelio_grpc_GrpcGetUserByIdRequest,
        __Marshaller_weltelio_grpc_GrpcUserResponse);

    /// <summary>
    /// Unary GetUserByUserId call, path "/weltelio.grpc.MemoryServiceGrpc/GetUserByUserId",
    /// returning GrpcUserResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetUserByUserIdRequest, global::WelteLio.Grpc.GrpcUserResponse> __Method_GetUserByUserId = new grpc::Method<global::WelteLio.Grpc.GrpcGetUserByUserIdRequest, global::WelteLio.Grpc.GrpcUserResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetUserByUserId",
        __Marshaller_weltelio_grpc_GrpcGetUserByUserIdRequest,
        __Marshaller_weltelio_grpc_GrpcUserResponse);

    /// <summary>
    /// Unary GetContextByUserId call, the only descriptor that produces GrpcContextResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetContextByUserIdRequest, global::WelteLio.Grpc.GrpcContextResponse> __Method_GetContextByUserId = new grpc::Method<global::WelteLio.Grpc.GrpcGetContextByUserIdRequest, global::WelteLio.Grpc.GrpcContextResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetContextByUserId",
        __Marshaller_weltelio_grpc_GrpcGetContextByUserIdRequest,
        __Marshaller_weltelio_grpc_GrpcContextResponse);

    /// <summary>
    /// Unary GetUserContexts call, the only descriptor that produces the plural
    /// GrpcContextsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetUserContextsRequest, global::WelteLio.Grpc.GrpcContextsResponse> __Method_GetUserContexts = new grpc::Method<global::WelteLio.Grpc.GrpcGetUserContextsRequest, global::WelteLio.Grpc.GrpcContextsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetUserContexts",
        __Marshaller_weltelio_grpc_GrpcGetUserContextsRequest,
        __Marshaller_weltelio_grpc_GrpcContextsResponse);

    /// <summary>
    /// Unary GetSnippetByKey call, returning one GrpcSnippetResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetSnippetByKeyRequest, global::WelteLio.Grpc.GrpcSnippetResponse> __Method_GetSnippetByKey = new grpc::Method<global::WelteLio.Grpc.GrpcGetSnippetByKeyRequest, global::WelteLio.Grpc.GrpcSnippetResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetSnippetByKey",
        __Marshaller_weltelio_grpc_GrpcGetSnippetByKeyRequest,
        __Marshaller_weltelio_grpc_GrpcSnippetResponse);

    /// <summary>
    /// Unary StoreSnippets call. It replies with the plural snippets response, which no other
    /// descriptor here uses.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcStoreSnippetsRequest, global::WelteLio.Grpc.GrpcSnippetsResponse> __Method_StoreSnippets = new grpc::Method<global::WelteLio.Grpc.GrpcStoreSnippetsRequest, global::WelteLio.Grpc.GrpcSnippetsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "StoreSnippets",
        __Marshaller_weltelio_grpc_GrpcStoreSnippetsRequest,
        __Marshaller_weltelio_grpc_GrpcSnippetsResponse);

    /// <summary>
    /// Unary DeleteSnippetsByTimeline call. It takes a timeline-keyed request and replies with
    /// GrpcDeleteSnippetsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcDeleteSnippetsByTimelineRequest, global::WelteLio.Grpc.GrpcDeleteSnippetsResponse> __Method_DeleteSnippetsByTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcDeleteSnippetsByTimelineRequest, global::WelteLio.Grpc.GrpcDeleteSnippetsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteSnippetsByTimeline",
        __Marshaller_weltelio_grpc_GrpcDeleteSnippetsByTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcDeleteSnippetsResponse);

    /// <summary>
    /// Unary GetToolResultById call, the only one that returns the singular tool result response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetToolResultByIdRequest, global::WelteLio.Grpc.GrpcToolResultResponse> __Method_GetToolResultById = new grpc::Method<global::WelteLio.Grpc.GrpcGetToolResultByIdRequest, global::WelteLio.Grpc.GrpcToolResultResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetToolResultById",
        __Marshaller_weltelio_grpc_GrpcGetToolResultByIdRequest,
        __Marshaller_weltelio_grpc_GrpcToolResultResponse);

    /// <summary>
    /// Unary GetToolResultsByMessageId call, replying with the plural tool results response shared
    /// with search and store.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetToolResultsByMessageIdRequest, global::WelteLio.Grpc.GrpcToolResultsResponse> __Method_GetToolResultsByMessageId = new grpc::Method<global::WelteLio.Grpc.GrpcGetToolResultsByMessageIdRequest, global::WelteLio.Grpc.GrpcToolResultsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetToolResultsByMessageId",
        __Marshaller_weltelio_grpc_GrpcGetToolResultsByMessageIdRequest,
        __Marshaller_weltelio_grpc_GrpcToolResultsResponse);

    /// <summary>
    /// Unary SearchToolResults call. Its path is
    /// "/weltelio.grpc.MemoryServiceGrpc/SearchToolResults", and its reply is
    /// GrpcToolResultsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcSearchToolResultsRequest, global::WelteLio.Grpc.GrpcToolResultsResponse> __Method_SearchToolResults = new grpc::Method<global::WelteLio.Grpc.GrpcSearchToolResultsRequest, global::WelteLio.Grpc.GrpcToolResultsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SearchToolResults",
        __Marshaller_weltelio_grpc_GrpcSearchToolResultsRequest,
        __Marshaller_weltelio_grpc_GrpcToolResultsResponse);

    /// <summary>
    /// Unary StoreToolResults call. Its reply type matches the two tool result reads.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcStoreToolResultsRequest, global::WelteLio.Grpc.GrpcToolResultsResponse> __Method_StoreToolResults = new grpc::Method<global::WelteLio.Grpc.GrpcStoreToolResultsRequest, global::WelteLio.Grpc.GrpcToolResultsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "StoreToolResults",
        __Marshaller_weltelio_grpc_GrpcStoreToolResultsRequest,
        __Marshaller_weltelio_grpc_GrpcToolResultsResponse);

    /// <summary>
    /// Unary CreateContainer call, returning the container response that GetContainer also uses.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcCreateContainerRequest, global::WelteLio.Grpc.GrpcContainerResponse> __Method_CreateContainer = new grpc::Method<global::WelteLio.Grpc.GrpcCreateContainerRequest, global::WelteLio.Grpc.GrpcContainerResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateContainer",
        __Marshaller_weltelio_grpc_GrpcCreateContainerRequest,
        __Marshaller_weltelio_grpc_GrpcContainerResponse);

    /// <summary>
    /// Unary GetContainer call, mapping GrpcGetContainerRequest to GrpcContainerResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetContainerRequest, global::WelteLio.Grpc.GrpcContainerResponse> __Method_GetContainer = new grpc::Method<global::WelteLio.Grpc.GrpcGetContainerRequest, global::WelteLio.Grpc.GrpcContainerResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetContainer",
        __Marshaller_weltelio_grpc_GrpcGetContainerRequest,
        __Marshaller_weltelio_grpc_GrpcContainerResponse);

    /// <summary>
    /// Unary PutContainerEntry call, returning a single GrpcContainerEntryResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcPutContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse> __Method_PutContainerEntry = new grpc::Method<global::WelteLio.Grpc.GrpcPutContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "PutContainerEntry",
        __Marshaller_weltelio_grpc_GrpcPutContainerEntryRequest,
        __Marshaller_weltelio_grpc_GrpcContainerEntryResponse);

    /// <summary>
    /// Unary UpdateContainerEntry call. It has a different request type from PutContainerEntry but
    /// the same single-entry reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpdateContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse> __Method_UpdateContainerEntry = new grpc::Method<global::WelteLio.Grpc.GrpcUpdateContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateContainerEntry",
        __Marshaller_weltelio_grpc_GrpcUpdateContainerEntryRequest,
        __Marshaller_weltelio_grpc_GrpcContainerEntryResponse);

    /// <summary>
    /// Unary GetContainerEntry call, the read-only call that also returns
    /// GrpcContainerEntryResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse> __Method_GetContainerEntry = new grpc::Method<global::WelteLio.Grpc.GrpcGetContainerEntryRequest, global::WelteLio.Grpc.GrpcContainerEntryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetContainerEntry",
        __Marshaller_weltelio_grpc_GrpcGetContainerEntryRequest,
        __Marshaller_weltelio_grpc_GrpcContainerEntryResponse);

    /// <summary>
    /// Unary ListContainerEntries call, replying with the plural entries response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListContainerEntriesRequest, global::WelteLio.Grpc.GrpcContainerEntriesResponse> __Method_ListContainerEntries = new grpc::Method<global::WelteLio.Grpc.GrpcListContainerEntriesRequest, global::WelteLio.Grpc.GrpcContainerEntriesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListContainerEntries",
        __Marshaller_weltelio_grpc_GrpcListContainerEntriesRequest,
        __Marshaller_weltelio_grpc_GrpcContainerEntriesResponse);

    /// <summary>
    /// Unary SearchContainerEntries call. Its reply type is the same GrpcContainerEntriesResponse
    /// that ListContainerEntries returns.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcSearchContainerEntriesRequest, global::WelteLio.Grpc.GrpcContainerEntriesResponse> __Method_SearchContainerEntries = new grpc::Method<global::WelteLio.Grpc.GrpcSearchContainerEntriesRequest, global::WelteLio.Grpc.GrpcContainerEntriesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SearchContainerEntries",
        __Marshaller_weltelio_grpc_GrpcSearchContainerEntriesRequest,
        __Marshaller_weltelio_grpc_GrpcContainerEntriesResponse);

    /// <summary>
    /// Unary DeleteContainerEntries call, replying with GrpcDeleteContainerEntriesResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcDeleteContainerEntriesRequest, global::WelteLio.Grpc.GrpcDeleteContainerEntriesResponse> __Method_DeleteContainerEntries = new grpc::Method<global::WelteLio.Grpc.GrpcDeleteContainerEntriesRequest, global::WelteLio.Grpc.GrpcDeleteContainerEntriesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteContainerEntries",
        __Marshaller_weltelio_grpc_GrpcDeleteContainerEntriesRequest,
        __Marshaller_weltelio_grpc_GrpcDeleteContainerEntriesResponse);

    /// <summary>
    /// Unary SaveAutomationTask call, returning the single automation task response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcSaveAutomationTaskRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse> __Method_SaveAutomationTask = new grpc::Method<global::WelteLio.Grpc.GrpcSaveAutomationTaskRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SaveAutomationTask",
        __Marshaller_weltelio_grpc_GrpcSaveAutomationTaskRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationTaskResponse);

    /// <summary>
    /// Unary GetAutomationTask call. Its request type is GrpcAutomationTaskRefRequest, the same as
    /// DeleteAutomationTask. The "GetAutomationTask" name in the path is what separates a read from
    /// a delete.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse> __Method_GetAutomationTask = new grpc::Method<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetAutomationTask",
        __Marshaller_weltelio_grpc_GrpcAutomationTaskRefRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationTaskResponse);

    /// <summary>
    /// Unary ListAutomationTasks call, returning the plural tasks response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListAutomationTasksRequest, global::WelteLio.Grpc.GrpcAutomationTasksResponse> __Method_ListAutomationTasks = new grpc::Method<global::WelteLio.Grpc.GrpcListAutomationTasksRequest, global::WelteLio.Grpc.GrpcAutomationTasksResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListAutomationTasks",
        __Marshaller_weltelio_grpc_GrpcListAutomationTasksRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationTasksResponse);

    /// <summary>
    /// Unary DeleteAutomationTask call. It takes the same request type as GetAutomationTask but
    /// replies with GrpcDeleteAutomationTaskResponse. Renaming "DeleteAutomationTask" would send
    /// these bytes to a path the server does not map to a delete.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest, global::WelteLio.Grpc.GrpcDeleteAutomationTaskResponse> __Method_DeleteAutomationTask = new grpc::Method<global::WelteLio.Grpc.GrpcAutomationTaskRefRequest, global::WelteLio.Grpc.GrpcDeleteAutomationTaskResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteAutomationTask",
        __Marshaller_weltelio_grpc_GrpcAutomationTaskRefRequest,
        __Marshaller_weltelio_grpc_GrpcDeleteAutomationTaskResponse);

    /// <summary>
    /// Unary ListDueAutomationTasks call. It has its own request type, and its reply is the same
    /// GrpcAutomationTasksResponse as ListAutomationTasks.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListDueAutomationTasksRequest, global::WelteLio.Grpc.GrpcAutomationTasksResponse> __Method_ListDueAutomationTasks = new grpc::Method<global::WelteLio.Grpc.GrpcListDueAutomationTasksRequest, global::WelteLio.Grpc.GrpcAutomationTasksResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListDueAutomationTasks",
        __Marshaller_weltelio_grpc_GrpcListDueAutomationTasksRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationTasksResponse);

    /// <summary>
    /// Unary EnsureAutomationTimeline call. It replies with GrpcTimelineResponse, the shared
    /// timeline type, not an automation type.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcEnsureAutomationTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse> __Method_EnsureAutomationTimeline = new grpc::Method<global::WelteLio.Grpc.GrpcEnsureAutomationTimelineRequest, global::WelteLio.Grpc.GrpcTimelineResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "EnsureAutomationTimeline",
        __Marshaller_weltelio_grpc_GrpcEnsureAutomationTimelineRequest,
        __Marshaller_weltelio_grpc_GrpcTimelineResponse);

    /// <summary>
    /// Unary AdvanceAutomationTask call, returning the task through GrpcAutomationTaskResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcAdvanceAutomationTaskRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse> __Method_AdvanceAutomationTask = new grpc::Method<global::WelteLio.Grpc.GrpcAdvanceAutomationTaskRequest, global::WelteLio.Grpc.GrpcAutomationTaskResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "AdvanceAutomationTask",
        __Marshaller_weltelio_grpc_GrpcAdvanceAutomationTaskRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationTaskResponse);

    /// <summary>
    /// Unary RecordAutomationRun call, the only descriptor that produces GrpcAutomationRunResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcRecordAutomationRunRequest, global::WelteLio.Grpc.GrpcAutomationRunResponse> __Method_RecordAutomationRun = new grpc::Method<global::WelteLio.Grpc.GrpcRecordAutomationRunRequest, global::WelteLio.Grpc.GrpcAutomationRunResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RecordAutomationRun",
        __Marshaller_weltelio_grpc_GrpcRecordAutomationRunRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationRunResponse);

    /// <summary>
    /// Unary ListAutomationRuns call, the only descriptor that produces GrpcAutomationRunsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListAutomationRunsRequest, global::WelteLio.Grpc.GrpcAutomationRunsResponse> __Method_ListAutomationRuns = new grpc::Method<global::WelteLio.Grpc.GrpcListAutomationRunsRequest, global::WelteLio.Grpc.GrpcAutomationRunsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListAutomationRuns",
        __Marshaller_weltelio_grpc_GrpcListAutomationRunsRequest,
        __Marshaller_weltelio_grpc_GrpcAutomationRunsResponse);

    /// <summary>
    /// Unary CreateApiDiff call, returning the api diff response that GetApiDiff shares.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcCreateApiDiffRequest, global::WelteLio.Grpc.GrpcApiDiffResponse> __Method_CreateApiDiff = new grpc::Method<global::WelteLio.Grpc.GrpcCreateApiDiffRequest, global::WelteLio.Grpc.GrpcApiDiffResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateApiDiff",
        __Marshaller_weltelio_grpc_GrpcCreateApiDiffRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffResponse);

    /// <summary>
    /// Unary GetApiDiff call, mapping GrpcGetApiDiffRequest to GrpcApiDiffResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetApiDiffRequest, global::WelteLio.Grpc.GrpcApiDiffResponse> __Method_GetApiDiff = new grpc::Method<global::WelteLio.Grpc.GrpcGetApiDiffRequest, global::WelteLio.Grpc.GrpcApiDiffResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetApiDiff",
        __Marshaller_weltelio_grpc_GrpcGetApiDiffRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffResponse);

    /// <summary>
    /// Unary ListApiDiffEntries call, replying with the plural api diff entries response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListApiDiffEntriesRequest, global::WelteLio.Grpc.GrpcApiDiffEntriesResponse> __Method_ListApiDiffEntries = new grpc::Method<global::WelteLio.Grpc.GrpcListApiDiffEntriesRequest, global::WelteLio.Grpc.GrpcApiDiffEntriesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListApiDiffEntries",
        __Marshaller_weltelio_grpc_GrpcListApiDiffEntriesRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffEntriesResponse);

    /// <summary>
    /// Unary AddApiDiffEntry call. It is the only one of the entry-changing calls that returns an
    /// entry rather than the found response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcAddApiDiffEntryRequest, global::WelteLio.Grpc.GrpcApiDiffEntryResponse> __Method_AddApiDiffEntry = new grpc::Method<global::WelteLio.Grpc.GrpcAddApiDiffEntryRequest, global::WelteLio.Grpc.GrpcApiDiffEntryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "AddApiDiffEntry",
        __Marshaller_weltelio_grpc_GrpcAddApiDiffEntryRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffEntryResponse);

    /// <summary>
    /// Unary RemoveApiDiffEntry call, replying with GrpcApiDiffEntryFoundResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcRemoveApiDiffEntryRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse> __Method_RemoveApiDiffEntry = new grpc::Method<global::WelteLio.Grpc.GrpcRemoveApiDiffEntryRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RemoveApiDiffEntry",
        __Marshaller_weltelio_grpc_GrpcRemoveApiDiffEntryRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffEntryFoundResponse);

    /// <summary>
    /// Unary ReorderApiDiffEntries call. Its path is
    /// "/weltelio.grpc.MemoryServiceGrpc/ReorderApiDiffEntries", and its reply is the same found
    /// response as RemoveApiDiffEntry.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcReorderApiDiffEntriesRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse> __Method_ReorderApiDiffEntries = new grpc::Method<global::WelteLio.Grpc.GrpcReorderApiDiffEntriesRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ReorderApiDiffEntries",
        __Marshaller_weltelio_grpc_GrpcReorderApiDiffEntriesRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffEntryFoundResponse);

    /// <summary>
    /// Unary UpdateApiDiffEntryResult call, the third descriptor that replies with
    /// GrpcApiDiffEntryFoundResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpdateApiDiffEntryResultRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse> __Method_UpdateApiDiffEntryResult = new grpc::Method<global::WelteLio.Grpc.GrpcUpdateApiDiffEntryResultRequest, global::WelteLio.Grpc.GrpcApiDiffEntryFoundResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateApiDiffEntryResult",
        __Marshaller_weltelio_grpc_GrpcUpdateApiDiffEntryResultRequest,
        __Marshaller_weltelio_grpc_GrpcApiDiffEntryFoundResponse);

    /// <summary>
    /// Unary GetFacts call, replying with GrpcFactsResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetFactsRequest, global::WelteLio.Grpc.GrpcFactsResponse> __Method_GetFacts = new grpc::Method<global::WelteLio.Grpc.GrpcGetFactsRequest, global::WelteLio.Grpc.GrpcFactsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetFacts",
        __Marshaller_weltelio_grpc_GrpcGetFactsRequest,
        __Marshaller_weltelio_grpc_GrpcFactsResponse);

    /// <summary>
    /// Unary UpsertFacts call, whose reply is the same GrpcFactsResponse that GetFacts returns.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpsertFactsRequest, global::WelteLio.Grpc.GrpcFactsResponse> __Method_UpsertFacts = new grpc::Method<global::WelteLio.Grpc.GrpcUpsertFactsRequest, global::WelteLio.Grpc.GrpcFactsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpsertFacts",
        __Marshaller_weltelio_grpc_GrpcUpsertFactsRequest,
        __Marshaller_weltelio_grpc_GrpcFactsResponse);

    /// <summary>
    /// Unary DeleteFacts call, replying with GrpcDeleteFactsResponse instead of the facts response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcDeleteFactsRequest, global::WelteLio.Grpc.GrpcDeleteFactsResponse> __Method_DeleteFacts = new grpc::Method<global::WelteLio.Grpc.GrpcDeleteFactsRequest, global::WelteLio.Grpc.GrpcDeleteFactsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteFacts",
        __Marshaller_weltelio_grpc_GrpcDeleteFactsRequest,
        __Marshaller_weltelio_grpc_GrpcDeleteFactsResponse);

    /// <summary>
    /// Unary GetGlobalContext call, returning GrpcGlobalContextResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetGlobalContextRequest, global::WelteLio.Grpc.GrpcGlobalContextResponse> __Method_GetGlobalContext = new grpc::Method<global::WelteLio.Grpc.GrpcGetGlobalContextRequest, global::WelteLio.Grpc.GrpcGlobalContextResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetGlobalContext",
        __Marshaller_weltelio_grpc_GrpcGetGlobalContextRequest,
        __Marshaller_weltelio_grpc_GrpcGlobalContextResponse);

    /// <summary>
    /// Unary UpsertGlobalContext call, whose reply type matches GetGlobalContext.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpsertGlobalContextRequest, global::WelteLio.Grpc.GrpcGlobalContextResponse> __Method_UpsertGlobalContext = new grpc::Method<global::WelteLio.Grpc.GrpcUpsertGlobalContextRequest, global::WelteLio.Grpc.GrpcGlobalContextResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpsertGlobalContext",
        __Marshaller_weltelio_grpc_GrpcUpsertGlobalContextRequest,
        __Marshaller_weltelio_grpc_GrpcGlobalContextResponse);

    /// <summary>
    /// Unary CreateCodeRepository call, returning the repository response shared by four calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcCreateCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse> __Method_CreateCodeRepository = new grpc::Method<global::WelteLio.Grpc.GrpcCreateCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateCodeRepository",
        __Marshaller_weltelio_grpc_GrpcCreateCodeRepositoryRequest,
        __Marshaller_weltelio_grpc_GrpcCodeRepositoryResponse);

    /// <summary>
    /// Unary GetCodeRepository call, mapping GrpcGetCodeRepositoryRequest to
    /// GrpcCodeRepositoryResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse> __Method_GetCodeRepository = new grpc::Method<global::WelteLio.Grpc.GrpcGetCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetCodeRepository",
        __Marshaller_weltelio_grpc_GrpcGetCodeRepositoryRequest,
        __Marshaller_weltelio_grpc_GrpcCodeRepositoryResponse);

    /// <summary>
    /// Unary ListCodeRepositories call, the only descriptor that produces
    /// GrpcCodeRepositoriesResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListCodeRepositoriesRequest, global::WelteLio.Grpc.GrpcCodeRepositoriesResponse> __Method_ListCodeRepositories = new grpc::Method<global::WelteLio.Grpc.GrpcListCodeRepositoriesRequest, global::WelteLio.Grpc.GrpcCodeRepositoriesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListCodeRepositories",
        __Marshaller_weltelio_grpc_GrpcListCodeRepositoriesRequest,
        __Marshaller_weltelio_grpc_GrpcCodeRepositoriesResponse);

    /// <summary>
    /// Unary UpdateCodeRepository call, returning the shared repository response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpdateCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse> __Method_UpdateCodeRepository = new grpc::Method<global::WelteLio.Grpc.GrpcUpdateCodeRepositoryRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateCodeRepository",
        __Marshaller_weltelio_grpc_GrpcUpdateCodeRepositoryRequest,
        __Marshaller_weltelio_grpc_GrpcCodeRepositoryResponse);

    /// <summary>
    /// Unary DeleteCodeRepository call, replying with GrpcDeleteCodeRepositoryResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcDeleteCodeRepositoryRequest, global::WelteLio.Grpc.GrpcDeleteCodeRepositoryResponse> __Method_DeleteCodeRepository = new grpc::Method<global::WelteLio.Grpc.GrpcDeleteCodeRepositoryRequest, global::WelteLio.Grpc.GrpcDeleteCodeRepositoryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteCodeRepository",
        __Marshaller_weltelio_grpc_GrpcDeleteCodeRepositoryRequest,
        __Marshaller_weltelio_grpc_GrpcDeleteCodeRepositoryResponse);

    /// <summary>
    /// Unary SetCodeRepositoryCredentialedService call. Its path is
    /// "/weltelio.grpc.MemoryServiceGrpc/SetCodeRepositoryCredentialedService", and it returns the
    /// same repository response as a general update.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcSetCodeRepositoryCredentialedServiceRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse> __Method_SetCodeRepositoryCredentialedService = new grpc::Method<global::WelteLio.Grpc.GrpcSetCodeRepositoryCredentialedServiceRequest, global::WelteLio.Grpc.GrpcCodeRepositoryResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetCodeRepositoryCredentialedService",
        __Marshaller_weltelio_grpc_GrpcSetCodeRepositoryCredentialedServiceRequest,
        __Marshaller_weltelio_grpc_GrpcCodeRepositoryResponse);

    /// <summary>
    /// Unary CreateCodeWorkspace call, returning GrpcCodeWorkspaceResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcCreateCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse> __Method_CreateCodeWorkspace = new grpc::Method<global::WelteLio.Grpc.GrpcCreateCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateCodeWorkspace",
        __Marshaller_weltelio_grpc_GrpcCreateCodeWorkspaceRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceResponse);

    /// <summary>
    /// Unary GetCodeWorkspace call, replying with the same single workspace response as create and
    /// update.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcGetCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse> __Method_GetCodeWorkspace = new grpc::Method<global::WelteLio.Grpc.GrpcGetCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetCodeWorkspace",
        __Marshaller_weltelio_grpc_GrpcGetCodeWorkspaceRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceResponse);

    /// <summary>
    /// Unary ListCodeWorkspaces call, returning the plural workspaces response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListCodeWorkspacesRequest, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse> __Method_ListCodeWorkspaces = new grpc::Method<global::WelteLio.Grpc.GrpcListCodeWorkspacesRequest, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListCodeWorkspaces",
        __Marshaller_weltelio_grpc_GrpcListCodeWorkspacesRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspacesResponse);

    /// <summary>
    /// Unary UpdateCodeWorkspace call, returning the full workspace through
    /// GrpcCodeWorkspaceResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse> __Method_UpdateCodeWorkspace = new grpc::Method<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateCodeWorkspace",
        __Marshaller_weltelio_grpc_GrpcUpdateCodeWorkspaceRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceResponse);

    /// <summary>
    /// Unary RequestDeleteCodeWorkspace call. It replies with the ok response and not a workspace,
    /// so the caller gets no workspace state back.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcRequestDeleteCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_RequestDeleteCodeWorkspace = new grpc::Method<global::WelteLio.Grpc.GrpcRequestDeleteCodeWorkspaceRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RequestDeleteCodeWorkspace",
        __Marshaller_weltelio_grpc_GrpcRequestDeleteCodeWorkspaceRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);

    /// <summary>
    /// Unary ListPendingDeleteCodeWorkspaces call. Its reply type is the same
    /// GrpcCodeWorkspacesResponse that ListCodeWorkspaces returns.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcListPendingDeleteCodeWorkspacesRequest, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse> __Method_ListPendingDeleteCodeWorkspaces = new grpc::Method<global::WelteLio.Grpc.GrpcListPendingDeleteCodeWorkspacesRequest, global::WelteLio.Grpc.GrpcCodeWorkspacesResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListPendingDeleteCodeWorkspaces",
        __Marshaller_weltelio_grpc_GrpcListPendingDeleteCodeWorkspacesRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspacesResponse);

    /// <summary>
    /// Unary ConfirmCodeWorkspaceDeleted call, replying with GrpcCodeWorkspaceOkResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcConfirmCodeWorkspaceDeletedRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_ConfirmCodeWorkspaceDeleted = new grpc::Method<global::WelteLio.Grpc.GrpcConfirmCodeWorkspaceDeletedRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ConfirmCodeWorkspaceDeleted",
        __Marshaller_weltelio_grpc_GrpcConfirmCodeWorkspaceDeletedRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);

    /// <summary>
    /// Unary ClaimCodeWorkspaceLease call. Its path is
    /// "/weltelio.grpc.MemoryServiceGrpc/ClaimCodeWorkspaceLease", and its reply is the shared ok
    /// response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcClaimCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_ClaimCodeWorkspaceLease = new grpc::Method<global::WelteLio.Grpc.GrpcClaimCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ClaimCodeWorkspaceLease",
        __Marshaller_weltelio_grpc_GrpcClaimCodeWorkspaceLeaseRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);

    /// <summary>
    /// Unary RenewCodeWorkspaceLease call, with its own request type and the shared ok reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcRenewCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_RenewCodeWorkspaceLease = new grpc::Method<global::WelteLio.Grpc.GrpcRenewCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "RenewCodeWorkspaceLease",
        __Marshaller_weltelio_grpc_GrpcRenewCodeWorkspaceLeaseRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);

    /// <summary>
    /// Unary ReleaseCodeWorkspaceLease call, the third lease descriptor that answers with
    /// GrpcCodeWorkspaceOkResponse.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcReleaseCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_ReleaseCodeWorkspaceLease = new grpc::Method<global::WelteLio.Grpc.GrpcReleaseCodeWorkspaceLeaseRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ReleaseCodeWorkspaceLease",
        __Marshaller_weltelio_grpc_GrpcReleaseCodeWorkspaceLeaseRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);

    /// <summary>
    /// Unary SetCodeWorkspaceInstalledPackages call, replying with the ok response.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcSetCodeWorkspaceInstalledPackagesRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_SetCodeWorkspaceInstalledPackages = new grpc::Method<global::WelteLio.Grpc.GrpcSetCodeWorkspaceInstalledPackagesRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "SetCodeWorkspaceInstalledPackages",
        __Marshaller_weltelio_grpc_GrpcSetCodeWorkspaceInstalledPackagesRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);

    /// <summary>
    /// Unary UpdateCodeWorkspaceStatus call, the last descriptor, replying with the ok response.
    /// Like every other Method here, it reads marshaller fields declared above it, so moving it
    /// higher in the file would not break it.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCode("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceStatusRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse> __Method_UpdateCodeWorkspaceStatus = new grpc::Method<global::WelteLio.Grpc.GrpcUpdateCodeWorkspaceStatusRequest, global::WelteLio.Grpc.GrpcCodeWorkspaceOkResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateCodeWorkspaceStatus",
        __Marshaller_weltelio_grpc_GrpcUpdateCodeWorkspaceStatusRequest,
        __Marshaller_weltelio_grpc_GrpcCodeWorkspaceOkResponse);
}
#endregion
#pragma warning restore 1591
