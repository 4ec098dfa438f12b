/*
 * Wraps the MCP gRPC service so callers can list and call tools, list prompts and resources, read
 * a resource and fetch server info. Unary calls are built inside lambdas handed to the base
 * class's ExecuteWithTokenRetryAsync, which supplies the CallOptions. Token is read inside each
 * lambda, so each attempt uses whatever token the base holds at that moment. ListResourcesAsync
 * instead opens a server stream with CreateCallOptions and drains it into a list. Every call goes
 * through Service, so the base client must be initialized first.
 */
using Grpc.Core;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using WelteLio.Grpc;
using WelteLio.Shared.Grpc.Clients;

namespace WelteLio.Shared.Clients;

/// <summary>
/// gRPC client for MCP server.
/// Communicates with MCP on the configured endpoint.
/// </summary>
public class McpClient : GrpcServiceClientBase<McpServiceGrpc.McpServiceGrpcClient>, IMcpClient
{
    public McpClient() : base("MCP") { }

    public McpClient(
        GrpcTokenManager tokenManager,
        GrpcChannelManager channelManager,
        ILogger<McpClient>? logger = null)
        : base(tokenManager, channelManager, "MCP", logger)
    {
    }

    protected override McpServiceGrpc.McpServiceGrpcClient CreateServiceClient(GrpcChannel channel)
        => new McpServiceGrpc.McpServiceGrpcClient(channel);

    /// <summary>
    /// Throws when the base has not created a client yet, so use before initialization fails with
    /// an explicit message instead of a NullReferenceException.
    /// </summary>
    private McpServiceGrpc.McpServiceGrpcClient Service => ServiceClient
        ?? throw new InvalidOperationException("Client not initialized. Call InitializeAsync first.");

    public Task<GrpcListToolsResponse> ListToolsAsync(string userToken, CancellationToken cancellationToken = default) =>
        ExecuteWithTokenRetryAsync(options =>
            Service.ListToolsAsync(new GrpcListToolsRequest
            {
                Token = Token,
                UserToken = userToken
            }, options).ResponseAsync,
            cancellationToken);

    /// <summary>
    /// The request is rebuilt on each attempt; malformed argumentsJson makes BuildCallToolRequest
    /// throw inside the lambda.
    /// </summary>
    public Task<GrpcCallToolResponse> CallToolAsync(string toolName, string argumentsJson, string userToken, CancellationToken cancellationToken = default) =>
        ExecuteWithTokenRetryAsync(options =>
            Service.CallToolAsync(BuildCallToolRequest(Token, toolName, argumentsJson, userToken), options).ResponseAsync,
            cancellationToken);

    /// <summary>
    /// Same as the overload above, but merges the given headers into each attempt's options.
    /// </summary>
    public Task<GrpcCallToolResponse> CallToolAsync(
        string toolName,
        string argumentsJson,
        string userToken,
        IReadOnlyDictionary<string, string>? headers,
        CancellationToken cancellationToken = default) =>
        ExecuteWithTokenRetryAsync(options =>
            Service.CallToolAsync(BuildCallToolRequest(Token, toolName, argumentsJson, userToken), WithHeaders(options, headers)).ResponseAsync,
            cancellationToken);

    public static CallOptions WithHeaders(CallOptions options, IReadOnlyDictionary<string, string>? headers)
    {
        // Null or empty headers return the options untouched, with no new Metadata allocated.
        if (headers is null || headers.Count == 0)
        {
            return options;
        }

        // Existing headers are copied first and the new ones appended; Metadata.Add does not
        // replace, so a key present in both is sent twice.
        var metadata = new Metadata();
        foreach (var entry in options.Headers ?? new Metadata())
        {
            metadata.Add(entry);
        }

        foreach (var (key, value) in headers)
        {
            metadata.Add(key, value);
        }

        return options.WithHeaders(metadata);
    }

    public static GrpcCallToolRequest BuildCallToolRequest(string? token, string toolName, string argumentsJson, string? userToken)
    {
        var request = new GrpcCallToolRequest
        {
            Token = token ?? string.Empty,
            ToolName = toolName,
            UserToken = userToken ?? string.Empty,
            ArgumentsJson = argumentsJson
        };

        // Parse throws on malformed JSON, and EnumerateObject throws if the root is not an object,
        // such as an array.
        using var document = JsonDocument.Parse(argumentsJson);
        foreach (var property in document.RootElement.EnumerateObject())
        {
            // Strings are stored unquoted, null as empty, anything else as raw JSON text:
            // {"a":"x","b":5,"c":null,"d":{"e":1}} gives a=x, b=5, c="", d={"e":1}. A repeated
            // name keeps its last value because the indexer overwrites.
            request.Arguments[property.Name] = property.Value.ValueKind switch
            {
                JsonValueKind.String => property.Value.GetString() ?? string.Empty,
                JsonValueKind.Null => string.Empty,
                _ => property.Value.GetRawText()
            };
        }

        return request;
    }

    public Task<GrpcMcpInfoResponse> GetMcpInfoAsync(CancellationToken cancellationToken = default) =>
        ExecuteWithTokenRetryAsync(options =>
            Service.GetMcpInfoAsync(new GrpcMcpInfoRequest(), options).ResponseAsync,
            cancellationToken);

    /// <summary>
    /// Does not go through ExecuteWithTokenRetryAsync; it buffers the whole server stream before
    /// returning, so a failure mid-stream throws and discards the items read so far.
    /// </summary>
    public async Task<List<GrpcResourceInfo>> ListResourcesAsync(string userToken, CancellationToken cancellationToken = default)
    {
        var call = Service.ListResources(new GrpcListResourcesRequest
        {
            Token = Token,
            UserToken = userToken
        }, CreateCallOptions(cancellationToken));

        var result = new List<GrpcResourceInfo>();
        await foreach (var resource in call.ResponseStream.ReadAllAsync(cancellationToken))
        {
            result.Add(resource);
        }

        return result;
    }

    public Task<GrpcListPromptsResponse> ListPromptsAsync(string userToken, CancellationToken cancellationToken = default) =>
        ExecuteWithTokenRetryAsync(options =>
            Service.ListPromptsAsync(new GrpcListPromptsRequest
            {
                Token = Token,
                UserToken = userToken
            }, options).ResponseAsync,
            cancellationToken);

    public Task<GrpcReadResourceResponse> ReadResourceAsync(string resourceUri, string userToken, CancellationToken cancellationToken = default) =>
        ExecuteWithTokenRetryAsync(options =>
            Service.ReadResourceAsync(new GrpcReadResourceRequest
            {
                Token = Token,
                Uri = resourceUri,
                UserToken = userToken
            }, options).ResponseAsync,
            cancellationToken);
}
