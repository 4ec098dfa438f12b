/*
 * Declares the asynchronous operations callers need from the code node's client: setting up a
 * workspace, managing repository secrets, pushing a branch, snapshots, sandbox flavors and
 * workspace image status. Every member takes a generated request message and an optional
 * cancellation token that defaults to none. Most return a single response task, while shell
 * execution and image builds stream their output as IAsyncEnumerable, so callers read chunks as
 * they arrive.
 */
using WelteLio.Grpc;

namespace WelteLio.Shared.Clients;

/// <summary>
/// Seam over the Claude Code node's gRPC client so the service's workspace
/// security and lifecycle logic can be exercised by tests without a live
/// node.
/// </summary>
public interface ICodeGrpc
{
	Task<GrpcInitializeWorkspaceResponse> InitializeWorkspaceAsync(GrpcInitializeWorkspaceRequest request, CancellationToken cancellationToken = default);
	Task<GrpcStoreRepoSecretResponse> StoreRepoSecretAsync(GrpcStoreRepoSecretRequest request, CancellationToken cancellationToken = default);
	Task<GrpcAssignRepositorySecretResponse> AssignRepositorySecretAsync(GrpcAssignRepositorySecretRequest request, CancellationToken cancellationToken = default);
	Task<GrpcDeleteSecretResponse> DeleteSecretAsync(GrpcDeleteSecretRequest request, CancellationToken cancellationToken = default);
	Task<GrpcPushWorkspaceBranchResponse> PushWorkspaceBranchAsync(GrpcPushWorkspaceBranchRequest request, CancellationToken cancellationToken = default);
	/// <summary>
	/// Output arrives as a sequence to be read with await foreach, and passing a token lets the
	/// caller stop the enumeration early.
	/// </summary>
	IAsyncEnumerable<GrpcExecuteWorkspaceShellOutput> ExecuteWorkspaceShellAsync(GrpcExecuteWorkspaceShellRequest request, CancellationToken cancellationToken = default);
	IAsyncEnumerable<GrpcBuildWorkspaceImageOutput> BuildWorkspaceImageAsync(GrpcBuildWorkspaceImageRequest request, CancellationToken cancellationToken = default);
	Task<GrpcListWorkspaceSnapshotsResponse> ListWorkspaceSnapshotsAsync(GrpcListWorkspaceSnapshotsRequest request, CancellationToken cancellationToken = default);
	Task<GrpcCreateWorkspaceSnapshotResponse> CreateWorkspaceSnapshotAsync(GrpcCreateWorkspaceSnapshotRequest request, CancellationToken cancellationToken = default);
	Task<GrpcRestoreWorkspaceSnapshotResponse> RestoreWorkspaceSnapshotAsync(GrpcRestoreWorkspaceSnapshotRequest request, CancellationToken cancellationToken = default);
	Task<GrpcDeleteWorkspaceSnapshotResponse> DeleteWorkspaceSnapshotAsync(GrpcDeleteWorkspaceSnapshotRequest request, CancellationToken cancellationToken = default);
	Task<GrpcListSandboxFlavorsResponse> ListSandboxFlavorsAsync(GrpcListSandboxFlavorsRequest request, CancellationToken cancellationToken = default);
	Task<GrpcGetWorkspaceImageStatusResponse> GetWorkspaceImageStatusAsync(GrpcGetWorkspaceImageStatusRequest request, CancellationToken cancellationToken = default);
}
