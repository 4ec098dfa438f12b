using WelteLio.Grpc;

namespace WelteLio.Shared.Clients;

/// <summary>
/// Seam over the Mail node's gRPC client so the service's <c>mail.*</c>
/// dispatch can be exercised by tests without a live node. Mirrors
/// <see cref="ICodeGrpc"/>'s shape.
/// </summary>
public interface IMailGrpc
{
	/// <summary>
	/// Listing accounts and folders needs no message ids. The calls below that take
	/// GrpcMailIdsRequest address particular messages.
	/// </summary>
	Task<GrpcMailAccountsResponse> ListAccountsAsync(GrpcMailAccountsRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailFoldersResponse> ListFoldersAsync(GrpcMailFoldersRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailSearchResponse> SearchAsync(GrpcMailSearchRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailReadResponse> ReadAsync(GrpcMailIdsRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailThreadResponse> ThreadAsync(GrpcMailThreadRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailHeadersResponse> HeadersAsync(GrpcMailIdsRequest request, CancellationToken cancellationToken = default);
	/// <summary>
	/// Move, delete and mark share GrpcMailChangeResponse, so a caller can handle the result of any
	/// change the same way.
	/// </summary>
	Task<GrpcMailChangeResponse> MoveAsync(GrpcMailIdsRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailChangeResponse> DeleteAsync(GrpcMailIdsRequest request, CancellationToken cancellationToken = default);
	Task<GrpcMailChangeResponse> MarkAsync(GrpcMailIdsRequest request, CancellationToken cancellationToken = default);
}
