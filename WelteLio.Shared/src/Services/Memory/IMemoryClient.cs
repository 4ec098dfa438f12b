using WelteLio.Shared.Clients;
using WelteLio.Shared.Models.Memory;

namespace WelteLio.Shared.Services.Memory
{
    /// <summary>
    /// Interface for memory clients that interact with the Memory service
    /// </summary>
    public interface IMemoryClient
    {
        /// <summary>
        /// Create a timeline branched from an origin timeline at a specific date
        /// </summary>
        /// <param name="userId">User ID that owns the timeline</param>
        /// <param name="originTimelineId">Origin timeline ID to branch from</param>
        /// <param name="originDate">Date to branch from</param>
        /// <returns>Timeline creation result</returns>
        Task<TimelineResult> CreateTimelineAsync(string userId, string originTimelineId, DateTime originDate);

        /// <summary>
        /// Create a parallel timeline that runs alongside the main timeline
        /// </summary>
        /// <param name="timelineId">Timeline ID to base the parallel timeline on</param>
        /// <returns>Parallel timeline creation result</returns>
        Task<TimelineResult> CreateParallelTimelineAsync(string timelineId);

        /// <summary>
        /// Destroy a timeline and all related data
        /// </summary>
        /// <param name="timelineId">Timeline ID to destroy</param>
        /// <returns>Destroy timeline result</returns>
        Task<DestroyTimelineResult> DestroyTimelineAsync(string timelineId);

        /// <summary>
        /// Get timeline by ID
        /// </summary>
        /// <param name="timelineId">Timeline ID to retrieve</param>
        /// <returns>Timeline if found, null otherwise</returns>
        Task<Timeline?> GetTimelineByIdAsync(string timelineId);

        /// <summary>
        /// Get the main timeline for a user
        /// </summary>
        /// <param name="userId">User ID to get main timeline for</param>
        /// <returns>Main timeline if found, null otherwise</returns>
        Task<Timeline?> GetMainTimelineAsync(string userId);

        /// <summary>
        /// Get all timelines for a user
        /// </summary>
        /// <param name="userId">User ID to get timelines for</param>
        /// <returns>List of timelines ordered by CreatedAt descending</returns>
        Task<List<Timeline>> GetTimelinesByUserIdAsync(string userId);

        /// <summary>
        /// Get a message by ID
        /// </summary>
        /// <param name="messageId">Message ID to retrieve</param>
        /// <returns>Message if found, null otherwise</returns>
        Task<Message?> GetMessageByIdAsync(string messageId);

        /// <summary>
        /// Get messages for a timeline within a date range
        /// </summary>
        /// <param name="timelineId">Timeline ID to get messages for</param>
        /// <param name="fromDate">Start date (optional)</param>
        /// <param name="toDate">End date (optional)</param>
        /// <param name="searchPatterns">Search patterns to look for within the search pattern (optional)</param>
        /// <returns>List of messages ordered by CreatedAt</returns>
        Task<List<Message>> GetMessagesAsync(
            string timelineId,
            DateTime? fromDate = null,
            DateTime? toDate = null,
            List<string>? searchPatterns = null);

        /// <summary>
        /// Get summarized messages for a timeline within a date range
        /// This processes all chunks in parallel and combines the results
        /// </summary>
        /// <param name="timelineId">Timeline ID to get messages for</param>
        /// <param name="fromDate">Start date (optional)</param>
        /// <param name="toDate">End date (optional)</param>
        /// <param name="searchPatterns">Search patterns to look for within the search pattern (optional)</param>
        /// <returns>List of combined messages from all processed chunks ordered by CreatedAt</returns>
        Task<List<Message>> GetSummarizedMessagesAsync(
            string timelineId,
            DateTime? fromDate = null,
            DateTime? toDate = null,
            List<string>? searchPatterns = null);

        /// <summary>
        /// Store multiple messages atomically
        /// </summary>
        /// <param name="messages">List of messages to store</param>
        /// <returns>List of stored messages</returns>
        Task<List<Message>> StoreMessagesAsync(List<Message> messages);

        /// <summary>
        /// Store or update a user by identity provider info
        /// </summary>
        /// <param name="user">User to store or update</param>
        /// <returns>Stored user</returns>
        Task<User> StoreUserByProviderIdAsync(User user);

        /// <summary>
        /// Get user by ID
        /// </summary>
        /// <param name="userId">User ID to retrieve</param>
        /// <returns>User if found, null otherwise</returns>
        Task<User?> GetUserByIdAsync(string userId);

        /// <summary>
        /// Get user by identity provider information
        /// </summary>
        /// <param name="identityProvider">Identity provider name</param>
        /// <param name="identityProviderId">Identity provider user ID</param>
        /// <returns>User if found, null otherwise</returns>
        Task<User?> GetUserByProviderIdAsync(string identityProvider, string identityProviderId);

        /// <summary>
        /// Get user context
        /// </summary>
        /// <param name="userId">User ID to get context for</param>
        /// <returns>Context if found, null otherwise</returns>
        Task<Context?> GetContextByUserIdAsync(string userId);

        /// <summary>
        /// Get all user contexts
        /// </summary>
        /// <param name="userId">User ID to get context for</param>
        /// <returns>List of user contexts</returns>
        Task<List<Context>> GetUserContextsAsync(string userId);

        /// <summary>
        /// Get snippet by ID
        /// </summary>
        /// <param name="snippetId">Snippet ID to retrieve</param>
        /// <returns>Snippet if found, null otherwise</returns>
        Task<Snippet?> GetSnippetByIdAsync(string snippetId);

        /// <summary>
        /// Store multiple snippets atomically
        /// </summary>
        /// <param name="snippets">List of snippets to store</param>
        /// <returns>List of stored snippets</returns>
        Task<List<Snippet>> StoreSnippetsAsync(List<Snippet> snippets);

        /// <summary>
        /// Get tool result by ID
        /// </summary>
        /// <param name="toolResultId">Tool result ID to retrieve</param>
        /// <returns>Tool result if found, null otherwise</returns>
        Task<ToolResult?> GetToolResultByIdAsync(string toolResultId);

        /// <summary>
        /// Get all tool results for a message
        /// </summary>
        /// <param name="messageId">Message ID to get tool results for</param>
        /// <returns>List of tool results ordered by CreatedAt</returns>
        Task<List<ToolResult>> GetToolResultsByMessageIdAsync(string messageId);

        /// <summary>
        /// Store multiple tool results atomically
        /// </summary>
        /// <param name="toolResults">List of tool results to store</param>
        /// <returns>List of stored tool results</returns>
        Task<List<ToolResult>> StoreToolResultsAsync(List<ToolResult> toolResults);
        
        /// <summary>
        /// Get reasoning by ID
        /// </summary>
        /// <param name="reasoningId">Reasoning ID to retrieve</param>
        /// <returns>Reasoning if found, null otherwise</returns>
        Task<Reasoning?> GetReasoningByIdAsync(string reasoningId);

        /// <summary>
        /// Get all reasoning entries for a message
        /// </summary>
        /// <param name="messageId">Message ID to get reasoning for</param>
        /// <returns>List of reasoning entries ordered by CreatedAt</returns>
        Task<List<Reasoning>> GetReasoningsByMessageIdAsync(string messageId);

        /// <summary>
        /// Store multiple reasoning entries atomically
        /// </summary>
        /// <param name="reasonings">List of reasoning to store</param>
        /// <returns>List of stored reasoning</returns>
        Task<List<Reasoning>> StoreReasoningsAsync(List<Reasoning> reasonings);
    }

    /// <summary>
    /// Factory for creating Memory clients
    /// </summary>
    public interface IMemoryClientFactory
    {
        /// <summary>
        /// Create a memory client with the specified endpoint and token
        /// </summary>
        /// <param name="endpoint">Memory service endpoint</param>
        /// <param name="token">Authentication token</param>
        /// <returns>Memory client instance</returns>
        IMemoryClient CreateClient(string endpoint, string token);
    }
}
