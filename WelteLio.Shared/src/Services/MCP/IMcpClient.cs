using WelteLio.Grpc;

namespace WelteLio.Shared.Services.MCP;

/// <summary>
/// Abstraction for MCP (Model Context Protocol) gRPC client operations.
/// Provides access to tools exposed by the MCP server, including knowledge
/// search (vector + document + graph stores) and web research tools
/// (fetch, search_and_summarize).
/// </summary>
public interface IMcpClient
{
    /// <summary>
    /// Executes a tool on the MCP server.
    /// </summary>
    /// <param name="toolName">Name of the tool to call.</param>
    /// <param name="arguments">JSON-encoded arguments matching the tool's input schema.</param>
    /// <param name="userToken">
    /// Optional lgToken of the calling user. When set, it is forwarded as gRPC
    /// metadata so MCP can resolve per-user state (for example the MCP endpoint)
    /// from Identity instead of falling back to its own global configuration.
    /// </param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Tool result with text content/error state.</returns>
    Task<GrpcCallToolResponse> CallToolAsync(
        string toolName,
        string arguments,
        string? userToken = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Executes a tool on the MCP server with additional request metadata headers.
    /// </summary>
    /// <param name="toolName">Name of the tool to call.</param>
    /// <param name="arguments">JSON-encoded arguments matching the tool's input schema.</param>
    /// <param name="userToken">
    /// Optional lgToken of the calling user. When set, it is forwarded as gRPC
    /// metadata so MCP can resolve per-user state (for example the MCP endpoint)
    /// from Identity instead of falling back to its own global configuration.
    /// </param>
    /// <param name="headers">
    /// Optional metadata headers forwarded as gRPC request metadata.
    /// </param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Tool result with text content/error state.</returns>
    Task<GrpcCallToolResponse> CallToolAsync(
        string toolName,
        string arguments,
        string? userToken,
        IReadOnlyDictionary<string, string>? headers,
        CancellationToken cancellationToken = default);
}
