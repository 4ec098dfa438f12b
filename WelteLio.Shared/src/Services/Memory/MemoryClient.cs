/*
 * Wraps a generated gRPC memory-service stub so callers work with the shared model types
 * (timelines, messages, users, contexts, snippets, tool results and reasoning steps) instead of
 * protobuf messages. The constructor builds one channel and one stub, and every public method
 * reuses them. Each method maps its arguments into a request, awaits the unary call, and maps the
 * reply back through a private Convert method. Lookups whose reply carries a Found flag return
 * null on a miss, while call or parse failures are logged and rethrown unchanged. Dispose releases
 * the shared channel.
 */
using Grpc.Net.Client;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using WelteLio.Grpc;
using WelteLio.Shared.Models.Memory;

namespace WelteLio.Shared.Services.Memory;

/// <summary>
/// Client for communicating with the memory service.
/// </summary>
public class MemoryClient : IMemoryClient, IDisposable
{
    /// <summary>
    /// Generated stub bound to _channel. Every RPC in this class goes through it, and both are
    /// assigned only in the constructor.
    /// </summary>
    private readonly MemoryServiceGrpc.MemoryServiceGrpcClient _client;
    /// <summary>
    /// Created in the constructor and released only in Dispose(bool).
    /// </summary>
    private readonly GrpcChannel _channel;
    /// <summary>
    /// Read by the interceptor from CreateTokenCredentials each time a call runs on the TLS
    /// channel. The constructor guarantees it is non-null, but it may still be empty.
    /// </summary>
    private readonly string _token;
    private readonly ILogger<MemoryClient>? _logger;
    /// <summary>
    /// Never null once the constructor has run, because a default MemoryClientOptions replaces a
    /// missing one. Here only the two message-size limits are read from it.
    /// </summary>
    private readonly MemoryClientOptions _options;
    /// <summary>
    /// Set by Dispose(bool) so that a second Dispose call does nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Initializes a new instance of the MemoryClient class.
    /// </summary>
    /// <param name="endpoint">Address of the memory service.</param>
    /// <param name="token">Access token for the memory service.</param>
    /// <param name="options">Options for configuring the client.</param>
    /// <param name="logger">Optional logger for tracking operations.</param>
    public MemoryClient(
        string endpoint, 
        string token, 
        MemoryClientOptions? options = null,
        ILogger<MemoryClient>? logger = null)
    {
        // Rejects a null token up front. An empty string passes and leads to no Authorization
        // header being added (see CreateTokenCredentials).
        _token = token ?? throw new ArgumentNullException(nameof(token));
        // The options object must exist before the channel options below read its size limits.
        _options = options ?? new MemoryClientOptions();
        _logger = logger;

        var useTls = endpoint != null && endpoint.StartsWith("https://", StringComparison.OrdinalIgnoreCase);

        // Bearer-token call credentials are combined only with the SSL credentials. On the
        // insecure branch no interceptor is attached, so calls over plain http carry no
        // Authorization header from this class.
        var channelOptions = new GrpcChannelOptions
        {
            MaxReceiveMessageSize = _options.MaxReceiveMessageSize,
            MaxSendMessageSize = _options.MaxSendMessageSize,
            Credentials = useTls
                ? ChannelCredentials.Create(ChannelCredentials.SecureSsl, CreateTokenCredentials())
                : ChannelCredentials.Insecure
        };

        // One channel per client instance, shared by every call until Dispose.
        _channel = GrpcChannel.ForAddress(endpoint, channelOptions);
        _client = new MemoryServiceGrpc.MemoryServiceGrpcClient(_channel);

        // Logs the endpoint but never the token.
        _logger?.LogInformation("MemoryClient initialized: endpoint={Endpoint}", endpoint);
    }

    /// <summary>
    /// Initializes a new instance of the MemoryClient class.
    /// </summary>
    /// <param name="options">Options for configuring the client.</param>
    /// <param name="logger">Optional logger for tracking operations.</param>
    public MemoryClient(MemoryClientOptions options, ILogger<MemoryClient>? logger = null)
        : this(options.Endpoint, options.Token, options, logger)
    {
    }

    /// <summary>
    /// Builds call credentials whose interceptor runs before each call on the TLS channel and
    /// appends the header to that call's metadata. Returning Task.CompletedTask keeps it
    /// synchronous. With an empty token it adds nothing and the call still proceeds.
    /// </summary>
    private CallCredentials CreateTokenCredentials()
    {
        return CallCredentials.FromInterceptor((context, metadata) =>
        {
            if (!string.IsNullOrEmpty(_token))
            {
                metadata.Add("Authorization", $"Bearer {_token}");
            }
            return Task.CompletedTask;
        });
    }

    #region Conversion Methods

    /// <summary>
    /// Maps a reply timeline to the model. Protobuf string fields cannot be null, so an empty
    /// Origin, OriginDate or LastActivity means absent and becomes null. CreatedAt has no such
    /// guard: an empty or malformed value makes DateTime.Parse throw FormatException, which reaches
    /// the caller through the public method's catch-and-rethrow.
    /// </summary>
    private Timeline ConvertTimeline(GrpcTimeline protoTimeline)
    {
        return new Timeline
        {
            Id = protoTimeline.Id,
            UserId = protoTimeline.UserId,
            Name = protoTimeline.Name,
            Description = protoTimeline.Description,
            Origin = string.IsNullOrEmpty(protoTimeline.Origin) ? null : protoTimeline.Origin,
            OriginDate = string.IsNullOrEmpty(protoTimeline.OriginDate) ? null : DateTime.Parse(protoTimeline.OriginDate),
            CreatedAt = DateTime.Parse(protoTimeline.CreatedAt),
            LastActivity = string.IsNullOrEmpty(protoTimeline.LastActivity) ? null : DateTime.Parse(protoTimeline.LastActivity)
        };
    }

    /// <summary>
    /// Inverse mapping. Nulls become empty strings, the same absent marker the reply mapping checks
    /// for. Dates are written with the round-trip "o" specifier (pattern
    /// yyyy-MM-ddTHH:mm:ss.fffffffK), which DateTime.Parse reads back.
    /// </summary>
    private GrpcTimeline ConvertTimeline(Timeline timeline)
    {
        return new GrpcTimeline
        {
            Id = timeline.Id,
            UserId = timeline.UserId,
            Name = timeline.Name,
            Description = timeline.Description,
            Origin = timeline.Origin ?? string.Empty,
            OriginDate = timeline.OriginDate?.ToString("o") ?? string.Empty,
            CreatedAt = timeline.CreatedAt.ToString("o"),
            LastActivity = timeline.LastActivity?.ToString("o") ?? string.Empty
        };
    }

    /// <summary>
    /// Applies the same empty-means-null rule to TimelineId and SummarizedContent. TokensUsed uses
    /// zero as its absent marker, so a reply value of 0 becomes null and 42 stays 42. The wire Role
    /// field fills the model's Type.
    /// </summary>
    private Message ConvertMessage(GrpcMessage protoMessage)
    {
        return new Message
        {
            Id = protoMessage.Id,
            TimelineId = string.IsNullOrEmpty(protoMessage.TimelineId) ? null : protoMessage.TimelineId,
            UserId = protoMessage.UserId,
            Type = protoMessage.Role,
            Content = protoMessage.Content,
            SummarizedContent = string.IsNullOrEmpty(protoMessage.SummarizedContent) ? null : protoMessage.SummarizedContent,
            TokensUsed = protoMessage.TokensUsed != 0 ? protoMessage.TokensUsed : (int?)null,
            Index = protoMessage.Index,
            CreatedAt = DateTime.Parse(protoMessage.CreatedAt),
            ContentHash = protoMessage.ContentHash,
        };
    }

    /// <summary>
    /// Mirror of the reply mapping. A null TokensUsed is sent as 0, so a message stored with 0
    /// tokens and one with unknown tokens look the same on the wire, and both read back as null.
    /// Index is cast to int for the wire field.
    /// </summary>
    private GrpcMessage ConvertMessage(Message message)
    {
        return new GrpcMessage
        {
            Id = message.Id,
            TimelineId = message.TimelineId ?? string.Empty,
            UserId = message.UserId,
            Role = message.Type,
            Content = message.Content,
            SummarizedContent = message.SummarizedContent ?? string.Empty,
            TokensUsed = message.TokensUsed ?? 0,
            Index = (int)message.Index,
            CreatedAt = message.CreatedAt.ToString("o"),
            ContentHash = message.ContentHash
        };
    }

    /// <summary>
    /// Username on the wire maps to Name on the model. CreatedAt must parse, or the calling method
    /// throws.
    /// </summary>
    private User ConvertUser(GrpcUser protoUser)
    {
        return new User
        {
            Id = protoUser.Id,
            IdentityProvider = protoUser.IdentityProvider,
            IdentityProviderId = protoUser.IdentityProviderId,
            Name = protoUser.Username,
            CreatedAt = DateTime.Parse(protoUser.CreatedAt)
        };
    }

    /// <summary>
    /// Unlike most outbound mappings, no field here is null-coalesced. The caller must therefore
    /// supply non-null Id, IdentityProvider, IdentityProviderId and Name, because generated
    /// protobuf string setters reject null.
    /// </summary>
    private GrpcUser ConvertUser(User user)
    {
        return new GrpcUser
        {
            Id = user.Id,
            IdentityProvider = user.IdentityProvider,
            IdentityProviderId = user.IdentityProviderId,
            Username = user.Name,
            CreatedAt = user.CreatedAt.ToString("o")
        };
    }

    /// <summary>
    /// Plain field copy. CreatedAt must be a parseable date string.
    /// </summary>
    private Snippet ConvertSnippet(GrpcSnippet protoSnippet)
    {
        return new Snippet
        {
            Id = protoSnippet.Id,
            Content = protoSnippet.Content,
            CreatedAt = DateTime.Parse(protoSnippet.CreatedAt)
        };
    }

    /// <summary>
    /// Writes CreatedAt in "o" format so the reply mapping can parse it again.
    /// </summary>
    private GrpcSnippet ConvertSnippet(Snippet snippet)
    {
        return new GrpcSnippet
        {
            Id = snippet.Id,
            Content = snippet.Content,
            CreatedAt = snippet.CreatedAt.ToString("o")
        };
    }

    /// <summary>
    /// ExecutionId on the wire becomes ToolCallId, and ToolInput/ToolOutput become Input/Output. An
    /// empty MessageId or ExecutionId maps to null.
    /// </summary>
    private ToolResult ConvertToolResult(GrpcToolResult protoToolResult)
    {
        return new ToolResult
        {
            Id = protoToolResult.Id,
            MessageId = string.IsNullOrEmpty(protoToolResult.MessageId) ? null : protoToolResult.MessageId,
            ToolName = protoToolResult.ToolName,
            Input = protoToolResult.ToolInput,
            Output = protoToolResult.ToolOutput,
            IsSuccess = protoToolResult.IsSuccess,
            ToolCallId = string.IsNullOrEmpty(protoToolResult.ExecutionId) ? null : protoToolResult.ExecutionId,
            CreatedAt = DateTime.Parse(protoToolResult.CreatedAt)
        };
    }

    /// <summary>
    /// Reverse of the reply mapping. A null MessageId or ToolCallId is sent as an empty string, so
    /// it reads back as null.
    /// </summary>
    private GrpcToolResult ConvertToolResult(ToolResult toolResult)
    {
        return new GrpcToolResult
        {
            Id = toolResult.Id,
            MessageId = toolResult.MessageId ?? string.Empty,
            ToolName = toolResult.ToolName,
            ToolInput = toolResult.Input,
            ToolOutput = toolResult.Output,
            IsSuccess = toolResult.IsSuccess,
            ExecutionId = toolResult.ToolCallId ?? string.Empty,
            CreatedAt = toolResult.CreatedAt.ToString("o")
        };
    }

    /// <summary>
    /// Copies Index straight from the wire. MessageId follows the empty-means-null rule.
    /// </summary>
    private Reasoning ConvertReasoning(GrpcReasoning protoReasoning)
    {
        return new Reasoning
        {
            Id = protoReasoning.Id,
            MessageId = string.IsNullOrEmpty(protoReasoning.MessageId) ? null : protoReasoning.MessageId,
            Index = protoReasoning.Index,
            Content = protoReasoning.Content,
            CreatedAt = DateTime.Parse(protoReasoning.CreatedAt)
        };
    }

    /// <summary>
    /// Index is cast to int for the wire field, and a null MessageId travels as an empty string.
    /// </summary>
    private GrpcReasoning ConvertReasoning(Reasoning reasoning)
    {
        return new GrpcReasoning
        {
            Id = reasoning.Id,
            MessageId = reasoning.MessageId ?? string.Empty,
            Index = (int)reasoning.Index,
            Content = reasoning.Content,
            CreatedAt = reasoning.CreatedAt.ToString("o")
        };
    }
    
    /// <summary>
    /// An empty UserId becomes null. Like the other inbound mappings, CreatedAt must parse.
    /// </summary>
    private Context ConvertContext(GrpcContext protoContext)
    {
        return new Context
        {
            Id = protoContext.Id,
            UserId = string.IsNullOrEmpty(protoContext.UserId) ? null : protoContext.UserId,
            Content = protoContext.Content,
            CreatedAt = DateTime.Parse(protoContext.CreatedAt)
        };
    }
    #endregion

    #region Timeline Methods

    /// <summary>
    /// The service reports the outcome through Found rather than through an error status. When
    /// Found is false, the method returns a TimelineResult with Success false, a null Timeline and
    /// a fixed error text instead of throwing. Exceptions such as RpcException are logged with all
    /// three arguments and rethrown with the bare throw, which keeps the original stack.
    /// </summary>
    public async Task<TimelineResult> CreateTimelineAsync(string userId, string originTimelineId, DateTime originDate)
    {
        try
        {
            // originTimelineId goes into the Origin field, and originDate is sent in "o" format.
            var request = new GrpcCreateTimelineRequest
            {
                UserId = userId,
                Origin = originTimelineId,
                OriginDate = originDate.ToString("o")
            };

            var response = await _client.CreateTimelineAsync(request);
            
            return new TimelineResult
            {
                Success = response.Found,
                Timeline = response.Found ? ConvertTimeline(response.Timeline) : null,
                Error = response.Found ? null : "Timeline creation failed"
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to create timeline: userId={UserId}, origin={Origin}, originDate={OriginDate}",
                userId, originTimelineId, originDate);
            throw;
        }
    }

    /// <summary>
    /// Same result shape as CreateTimelineAsync. A reply without Found yields Success false rather
    /// than an exception.
    /// </summary>
    public async Task<TimelineResult> CreateParallelTimelineAsync(string timelineId)
    {
        try
        {
            var request = new GrpcCreateParallelTimelineRequest
            {
                TimelineId = timelineId
            };

            var response = await _client.CreateParallelTimelineAsync(request);
            
            return new TimelineResult
            {
                Success = response.Found,
                Timeline = response.Found ? ConvertTimeline(response.Timeline) : null,
                Error = response.Found ? null : "Parallel timeline creation failed"
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to create parallel timeline: timelineId={TimelineId}", timelineId);
            throw;
        }
    }

    /// <summary>
    /// Success comes from the reply's own Success flag. TimelineId is taken from the reply, not
    /// echoed from the argument.
    /// </summary>
    public async Task<DestroyTimelineResult> DestroyTimelineAsync(string timelineId)
    {
        try
        {
            var request = new GrpcDestroyTimelineRequest
            {
                TimelineId = timelineId
            };

            var response = await _client.DestroyTimelineAsync(request);
            
            return new DestroyTimelineResult
            {
                Success = response.Success,
                TimelineId = response.TimelineId,
                Error = response.Success ? null : "Timeline destruction failed"
            };
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to destroy timeline: timelineId={TimelineId}", timelineId);
            throw;
        }
    }

    /// <summary>
    /// Returns null when the service reports no match and throws only on call or parse failure, so
    /// callers must handle both outcomes.
    /// </summary>
    public async Task<Timeline?> GetTimelineByIdAsync(string timelineId)
    {
        try
        {
            var request = new GrpcGetTimelineByIdRequest
            {
                TimelineId = timelineId
            };

            var response = await _client.GetTimelineByIdAsync(request);
            return response.Found ? ConvertTimeline(response.Timeline) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get timeline by ID: timelineId={TimelineId}", timelineId);
            throw;
        }
    }

    /// <summary>
    /// Same found-or-null pattern, keyed by user rather than by timeline ID.
    /// </summary>
    public async Task<Timeline?> GetMainTimelineAsync(string userId)
    {
        try
        {
            var request = new GrpcGetMainTimelineRequest
            {
                UserId = userId
            };

            var response = await _client.GetMainTimelineAsync(request);
            return response.Found ? ConvertTimeline(response.Timeline) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get main timeline: userId={UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Converts every timeline in the reply. An empty reply gives an empty list, never null.
    /// </summary>
    public async Task<List<Timeline>> GetTimelinesByUserIdAsync(string userId)
    {
        try
        {
            var request = new GrpcGetTimelinesByUserIdRequest
            {
                UserId = userId
            };

            var response = await _client.GetTimelinesByUserIdAsync(request);
            return response.Timelines.Select(ConvertTimeline).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get timelines by user ID: userId={UserId}", userId);
            throw;
        }
    }

    #endregion

    #region Message Methods

    /// <summary>
    /// Found-or-null lookup. The reply message goes through ConvertMessage, so a zero TokensUsed
    /// comes back as null.
    /// </summary>
    public async Task<Message?> GetMessageByIdAsync(string messageId)
    {
        try
        {
            var request = new GrpcGetMessageByIdRequest
            {
                MessageId = messageId
            };

            var response = await _client.GetMessageByIdAsync(request);
            return response.Found ? ConvertMessage(response.Message) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get message by ID: messageId={MessageId}", messageId);
            throw;
        }
    }

    /// <summary>
    /// Only timelineId is required. Null dates are sent as empty strings, the same absent marker
    /// the conversions use.
    /// </summary>
    public async Task<List<Message>> GetMessagesAsync(
        string timelineId, 
        DateTime? fromDate = null, 
        DateTime? toDate = null,
        List<string>? searchPatterns = null)
    {
        try
        {
            var request = new GrpcGetMessagesRequest
            {
                TimelineId = timelineId,
                FromDate = fromDate?.ToString("o") ?? string.Empty,
                ToDate = toDate?.ToString("o") ?? string.Empty
            };

            // Null and empty pattern lists produce the same request, because the repeated field
            // simply stays empty.
            if (searchPatterns != null && searchPatterns.Any())
            {
                request.SearchPatterns.AddRange(searchPatterns);
            }

            var response = await _client.GetMessagesAsync(request);
            return response.Messages.Select(ConvertMessage).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get messages: timelineId={TimelineId}", timelineId);
            throw;
        }
    }

    /// <summary>
    /// Builds the same request shape as GetMessagesAsync but calls a separate RPC, and maps the
    /// reply with the same ConvertMessage.
    /// </summary>
    public async Task<List<Message>> GetSummarizedMessagesAsync(
        string timelineId,
        DateTime? fromDate = null,
        DateTime? toDate = null,
        List<string>? searchPatterns = null)
    {
        try
        {
            var request = new GrpcGetSummarizedMessagesRequest
            {
                TimelineId = timelineId,
                FromDate = fromDate?.ToString("o") ?? string.Empty,
                ToDate = toDate?.ToString("o") ?? string.Empty
            };

            // Same guard as in GetMessagesAsync: patterns are added only when there is at least
            // one.
            if (searchPatterns != null && searchPatterns.Any())
            {
                request.SearchPatterns.AddRange(searchPatterns);
            }

            var response = await _client.GetSummarizedMessagesAsync(request);
            return response.Messages.Select(ConvertMessage).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get summarized messages: timelineId={TimelineId}", timelineId);
            throw;
        }
    }

    /// <summary>
    /// The collection initializer adds each converted message to the request's repeated field. The
    /// returned list is built from the service reply, not from the input list.
    /// </summary>
    public async Task<List<Message>> StoreMessagesAsync(List<Message> messages)
    {
        try
        {
            var request = new GrpcStoreMessagesRequest
            {
                Messages = { messages.Select(ConvertMessage) }
            };

            var response = await _client.StoreMessagesAsync(request);
            return response.Messages.Select(ConvertMessage).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to store messages: count={Count}", messages.Count);
            throw;
        }
    }
    #endregion

    #region User Methods

    /// <summary>
    /// Sends the whole user and returns the user from the reply. There is no Found check, so the
    /// reply's User must be present and have a parseable CreatedAt.
    /// </summary>
    public async Task<User> StoreUserByProviderIdAsync(User user)
    {
        try
        {
            var request = new GrpcStoreUserByProviderIdRequest
            {
                User = ConvertUser(user)
            };

            var response = await _client.StoreUserByProviderIdAsync(request);
            return ConvertUser(response.User);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to store user by provider ID");
            throw;
        }
    }

    /// <summary>
    /// Found-or-null lookup by internal user ID.
    /// </summary>
    public async Task<User?> GetUserByIdAsync(string userId)
    {
        try
        {
            var request = new GrpcGetUserByIdRequest
            {
                UserId = userId
            };

            var response = await _client.GetUserByIdAsync(request);
            return response.Found ? ConvertUser(response.User) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get user by ID: userId={UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Looks up by the provider name and provider-side ID pair. Unlike the lookup by ID, the error
    /// log carries no identifiers.
    /// </summary>
    public async Task<User?> GetUserByProviderIdAsync(string identityProvider, string identityProviderId)
    {
        try
        {
            var request = new GrpcGetUserByProviderIdRequest
            {
                IdentityProvider = identityProvider,
                IdentityProviderId = identityProviderId
            };

            var response = await _client.GetUserByProviderIdAsync(request);
            return response.Found ? ConvertUser(response.User) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get user by provider ID");
            throw;
        }
    }

    /// <summary>
    /// Returns a single context or null. GetUserContextsAsync returns all of them as a list.
    /// </summary>
    public async Task<Context?> GetContextByUserIdAsync(string userId)
    {
        try
        {
            var request = new GrpcGetContextByUserIdRequest
            {
                UserId = userId
            };

            var response = await _client.GetContextByUserIdAsync(request);
            return response.Found ? ConvertContext(response.Context) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get context by user ID: userId={UserId}", userId);
            throw;
        }
    }

    /// <summary>
    /// Converts every context in the reply. An empty reply gives an empty list.
    /// </summary>
    public async Task<List<Context>> GetUserContextsAsync(string userId)
    {
        try
        {
            var request = new GrpcGetUserContextsRequest
            {
                UserId = userId
            };

            var response = await _client.GetUserContextsAsync(request);
            return response.Contexts.Select(ConvertContext).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get user contexts: userId={UserId}", userId);
            throw;
        }
    }

    #endregion

    #region Snippet Methods

    /// <summary>
    /// Found-or-null lookup by snippet ID.
    /// </summary>
    public async Task<Snippet?> GetSnippetByIdAsync(string snippetId)
    {
        try
        {
            var request = new GrpcGetSnippetByIdRequest
            {
                SnippetId = snippetId
            };

            var response = await _client.GetSnippetByIdAsync(request);
            return response.Found ? ConvertSnippet(response.Snippet) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get snippet by ID: snippetId={SnippetId}", snippetId);
            throw;
        }
    }

    /// <summary>
    /// Batch store. The result reflects the snippets as returned by the service, mapped back
    /// through ConvertSnippet.
    /// </summary>
    public async Task<List<Snippet>> StoreSnippetsAsync(List<Snippet> snippets)
    {
        try
        {
            var request = new GrpcStoreSnippetsRequest
            {
                Snippets = { snippets.Select(ConvertSnippet) }
            };

            var response = await _client.StoreSnippetsAsync(request);
            return response.Snippets.Select(ConvertSnippet).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to store snippets: count={Count}", snippets.Count);
            throw;
        }
    }
    #endregion

    #region Tool Result Methods

    /// <summary>
    /// Found-or-null lookup by tool result ID.
    /// </summary>
    public async Task<ToolResult?> GetToolResultByIdAsync(string toolResultId)
    {
        try
        {
            var request = new GrpcGetToolResultByIdRequest
            {
                ToolResultId = toolResultId
            };

            var response = await _client.GetToolResultByIdAsync(request);
            return response.Found ? ConvertToolResult(response.ToolResult) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get tool result by ID: toolResultId={ToolResultId}", toolResultId);
            throw;
        }
    }

    /// <summary>
    /// Lists tool results for one message. An empty reply gives an empty list.
    /// </summary>
    public async Task<List<ToolResult>> GetToolResultsByMessageIdAsync(string messageId)
    {
        try
        {
            var request = new GrpcGetToolResultsByMessageIdRequest
            {
                MessageId = messageId
            };

            var response = await _client.GetToolResultsByMessageIdAsync(request);
            return response.ToolResults.Select(ConvertToolResult).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get tool results by message ID: messageId={MessageId}", messageId);
            throw;
        }
    }

    /// <summary>
    /// Batch store with the same request and reply pattern as StoreMessagesAsync. The log records
    /// only the input count.
    /// </summary>
    public async Task<List<ToolResult>> StoreToolResultsAsync(List<ToolResult> toolResults)
    {
        try
        {
            var request = new GrpcStoreToolResultsRequest
            {
                ToolResults = { toolResults.Select(ConvertToolResult) }
            };

            var response = await _client.StoreToolResultsAsync(request);
            return response.ToolResults.Select(ConvertToolResult).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to store tool results: count={Count}", toolResults.Count);
            throw;
        }
    }

    #endregion

    #region Reasoning Methods

    /// <summary>
    /// Found-or-null lookup by reasoning ID.
    /// </summary>
    public async Task<Reasoning?> GetReasoningByIdAsync(string reasoningId)
    {
        try
        {
            var request = new GrpcGetReasoningByIdRequest
            {
                ReasoningId = reasoningId
            };

            var response = await _client.GetReasoningByIdAsync(request);
            return response.Found ? ConvertReasoning(response.Reasoning) : null;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get reasoning by ID: reasoningId={ReasoningId}", reasoningId);
            throw;
        }
    }

    /// <summary>
    /// Lists reasoning entries for one message, in the order the reply lists them.
    /// </summary>
    public async Task<List<Reasoning>> GetReasoningsByMessageIdAsync(string messageId)
    {
        try
        {
            var request = new GrpcGetReasoningsByMessageIdRequest
            {
                MessageId = messageId
            };

            var response = await _client.GetReasoningsByMessageIdAsync(request);
            return response.Reasonings.Select(ConvertReasoning).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get reasonings by message ID: messageId={MessageId}", messageId);
            throw;
        }
    }

    /// <summary>
    /// Batch store. Each entry's Index is narrowed to int on the way out and read back from the
    /// reply.
    /// </summary>
    public async Task<List<Reasoning>> StoreReasoningsAsync(List<Reasoning> reasonings)
    {
        try
        {
            var request = new GrpcStoreReasoningsRequest
            {
                Reasonings = { reasonings.Select(ConvertReasoning) }
            };

            var response = await _client.StoreReasoningsAsync(request);
            return response.Reasonings.Select(ConvertReasoning).ToList();
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to store reasoning steps: count={Count}", reasonings.Count);
            throw;
        }
    }

    #endregion

    #region IDisposable Implementation

    /// <summary>
    /// Public entry of the dispose pattern. It releases managed state and then tells the runtime
    /// that finalizing this object is unnecessary.
    /// </summary>
    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Virtual so that a derived class can release its own resources and then call this base
    /// version.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        // This guard makes repeated Dispose calls harmless.
        if (!_disposed)
        {
            // The channel is released only on the managed path. With disposing false nothing is
            // released, but the flag is still set.
            if (disposing)
            {
                // Closes the channel that the stub in _client depends on.
                _channel?.Dispose();
                _logger?.LogInformation("MemoryClient disposed");
            }
            _disposed = true;
        }
    }

    #endregion
}
