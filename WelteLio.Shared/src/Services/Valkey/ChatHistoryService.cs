using System.Security.Cryptography;
using System.Text;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Models.Chat;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Services.Valkey;

/// <summary>
/// Service for managing chat history using Valkey (Redis-compatible) storage
/// </summary>
public class ChatHistoryService : IChatHistoryService
{
    private readonly IValkeyService _valkeyService;
    /// <summary>
    /// The logger may be null, so every log call uses ?. and the service works without logging.
    /// </summary>
    private readonly ILogger<ChatHistoryService>? _logger;
    private bool _disposed = false;

    // Valkey key prefix for chat history
    private const string ChatHistoryPrefix = "mal:chat:history:";
    // Maximum number of messages to store per session
    private const long MaxHistoryLength = 1000;

    /// <summary>
    /// Initializes a new instance of the ChatHistoryService class
    /// </summary>
    /// <param name="valkeyService">The Valkey service for Redis operations</param>
    /// <param name="logger">Optional logger instance</param>
    public ChatHistoryService(IValkeyService valkeyService, ILogger<ChatHistoryService>? logger = null)
    {
        _valkeyService = valkeyService;
        _logger = logger;
        _logger?.LogInformation("ChatHistoryService initialized with Valkey storage");
    }

    /// <summary>
    /// Generates a Valkey key from the access token (one-way hash)
    /// </summary>
    /// <param name="accessToken">The access token</param>
    /// <returns>The Valkey key for the session</returns>
    private string GetSessionKey(string accessToken)
    {
        // Every public caller wraps this in try/catch. A blank token therefore never throws to the
        // caller: it becomes an empty list, false or 0, and an error is logged.
        if (string.IsNullOrWhiteSpace(accessToken))
        {
            throw new ArgumentException("Access token cannot be null or empty", nameof(accessToken));
        }

        // One-way hash to create a stable key from the access token
        using var sha256 = SHA256.Create();
        // SHA-256 yields 32 bytes, so the key ends in 64 hex characters whatever the token's
        // length. The same token always maps to the same key, and the token cannot be read back
        // from the key.
        var hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(accessToken));
        // BitConverter produces "AB-CD-..." in upper case. Removing the dashes and lowering the
        // case gives a single stable form, so every method addresses the same key.
        var hashHex = BitConverter.ToString(hashBytes).Replace("-", "").ToLowerInvariant();
        
        return $"{ChatHistoryPrefix}{hashHex}";
    }

    /// <summary>
    /// Gets the chat history for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to get chat history for</param>
    /// <returns>A list of chat messages, or empty list if no history exists</returns>
    public async Task<List<ChatMessage>> GetHistoryAsync(string accessToken)
    {
        try
        {
            var key = GetSessionKey(accessToken);
            _logger?.LogDebug("Getting chat history for session key: {Key}", key);
            
            var serializedMessages = await _valkeyService.ListRangeAsync(key);
            var messages = new List<ChatMessage>();
            
            foreach (var serialized in serializedMessages)
            {
                var message = ChatMessage.Deserialize(serialized);
                // Entries that fail to deserialize are logged and skipped instead of aborting the
                // read. The returned list can therefore be shorter than GetHistoryCountAsync
                // reports.
                if (message != null)
                {
                    messages.Add(message);
                }
                else
                {
                    _logger?.LogWarning("Failed to deserialize chat message from Valkey: {Serialized}", serialized);
                }
            }

            _logger?.LogDebug("Retrieved {Count} messages from chat history", messages.Count);
            return messages;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get chat history for access token");
            // Any failure, including a blank token, reads as an empty history. Callers cannot tell
            // "no history" from "read failed".
            return new List<ChatMessage>();
        }
    }

    /// <summary>
    /// Saves a single chat message for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to save the message for</param>
    /// <param name="message">The chat message to save</param>
    /// <returns>True if saving was successful, false otherwise</returns>
    public async Task<bool> SaveMessageAsync(string accessToken, ChatMessage message)
    {
        // A null message is rejected before the key is computed, so no access-token check runs for
        // it.
        if (message == null)
        {
            return false;
        }

        try
        {
            var key = GetSessionKey(accessToken);
            _logger?.LogDebug("Saving chat message to session key: {Key}, message role: {Role}", key, message.Role);
            
            // Serialize the message
            var serialized = message.Serialize();
            
            // Add to the list
            var length = await _valkeyService.ListRightPushAsync(key, serialized);
            
            // Trim the list if it's too long
            if (length > MaxHistoryLength)
            {
                // The last MaxHistoryLength entries are kept, so the list holds at most 1000
                // entries. With 1001 entries, the oldest one at index 0 is removed.
                await _valkeyService.ListTrimAsync(key, -MaxHistoryLength, -1);
                _logger?.LogDebug("Trimmed chat history to {MaxLength} messages", MaxHistoryLength);
            }
            
            _logger?.LogDebug("Saved chat message to Valkey, list length: {Length}", length);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save chat message to Valkey");
            return false;
        }
    }

    /// <summary>
    /// Saves multiple chat messages to the history
    /// </summary>
    /// <param name="accessToken">The access token</param>
    /// <param name="messages">The list of messages to save</param>
    /// <returns>True if saving was successful, false otherwise</returns>
    public async Task<bool> SaveMessagesAsync(string accessToken, List<ChatMessage> messages)
    {
        // An empty or null batch returns false without touching storage. Callers cannot tell it
        // apart from a storage failure.
        if (messages == null || messages.Count == 0)
        {
            return false;
        }

        try
        {
            var key = GetSessionKey(accessToken);
            _logger?.LogDebug("Saving {Count} chat messages to session key: {Key}", messages.Count, key);
            
            // Messages are pushed one at a time, in list order. If a push fails partway through,
            // the earlier messages stay stored and the method returns false. A null element throws
            // on Serialize and takes this same path.
            foreach (var message in messages)
            {
                var serialized = message.Serialize();
                await _valkeyService.ListRightPushAsync(key, serialized);
            }
            
            // Trim the list if needed
            var currentLength = await _valkeyService.ListLengthAsync(key);
            if (currentLength > MaxHistoryLength)
            {
                await _valkeyService.ListTrimAsync(key, -MaxHistoryLength, -1);
                _logger?.LogDebug("Trimmed chat history to {MaxLength} messages after batch save", MaxHistoryLength);
            }
            
            _logger?.LogDebug("Saved {Count} chat messages to Valkey", messages.Count);
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to save chat messages to Valkey");
            return false;
        }
    }

    /// <summary>
    /// Clears the chat history for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to clear chat history for</param>
    /// <returns>True if clearing was successful, false otherwise</returns>
    public async Task<bool> ClearHistoryAsync(string accessToken)
    {
        try
        {
            var key = GetSessionKey(accessToken);
            _logger?.LogDebug("Clearing chat history for session key: {Key}", key);
            
            var result = await _valkeyService.ListClearAsync(key);
            
            _logger?.LogDebug("Cleared chat history for session");
            // This returns the storage call's own result, so false can mean either a failed clear
            // or whatever ListClearAsync reports. A thrown exception also gives false.
            return result;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to clear chat history from Valkey");
            return false;
        }
    }

    /// <summary>
    /// Gets the number of messages in the chat history for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to get chat history count for</param>
    /// <returns>The number of messages in the chat history</returns>
    public async Task<long> GetHistoryCountAsync(string accessToken)
    {
        try
        {
            var key = GetSessionKey(accessToken);
            var length = await _valkeyService.ListLengthAsync(key);
            
            _logger?.LogDebug("Chat history count for session: {Count}", length);
            return length;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to get chat history count from Valkey");
            // On failure the count is 0, which is the same as an empty or missing list.
            return 0;
        }
    }

    /// <summary>
    /// Disposes the service
    /// </summary>
    public void Dispose()
    {
        // The service owns no resources of its own. The injected Valkey service is not disposed
        // here, and calling Dispose more than once is a no-op.
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// Interface for chat history service operations
/// </summary>
public interface IChatHistoryService : IDisposable
{
    /// <summary>
    /// Gets the chat history for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to get chat history for</param>
    /// <returns>A list of chat messages, or empty list if no history exists</returns>
    Task<List<ChatMessage>> GetHistoryAsync(string accessToken);

    /// <summary>
    /// Saves a single chat message for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to save the message for</param>
    /// <param name="message">The chat message to save</param>
    /// <returns>True if saving was successful, false otherwise</returns>
    Task<bool> SaveMessageAsync(string accessToken, ChatMessage message);

    /// <summary>
    /// Saves multiple chat messages to the history
    /// </summary>
    /// <param name="accessToken">The access token</param>
    /// <param name="messages">The list of messages to save</param>
    /// <returns>True if saving was successful, false otherwise</returns>
    Task<bool> SaveMessagesAsync(string accessToken, List<ChatMessage> messages);

    /// <summary>
    /// Clears the chat history for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to clear chat history for</param>
    /// <returns>True if clearing was successful, false otherwise</returns>
    Task<bool> ClearHistoryAsync(string accessToken);

    /// <summary>
    /// Gets the number of messages in the chat history for the specified access token
    /// </summary>
    /// <param name="accessToken">The access token to get chat history count for</param>
    /// <returns>The number of messages in the chat history</returns>
    Task<long> GetHistoryCountAsync(string accessToken);
}
