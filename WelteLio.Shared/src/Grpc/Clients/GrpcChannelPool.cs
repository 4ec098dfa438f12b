using System.Collections.Concurrent;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;

namespace WelteLio.Shared.Grpc.Clients;

/// <summary>
/// Pool for managing gRPC channels to avoid recreating them on each client instantiation.
/// 
/// This pool ensures that:
/// - Channels are reused across multiple client instances
/// - Connections are managed efficiently
/// - Old channels are cleaned up properly
/// </summary>
public class GrpcChannelPool : IDisposable
{
    private readonly ConcurrentDictionary<string, ChannelPoolEntry> _channels = new();
    private readonly GrpcClientOptions _defaultOptions;
    private readonly ILogger<GrpcChannelPool>? _logger;
    private readonly object _cleanupLock = new();
    private readonly TimeSpan _cleanupInterval = TimeSpan.FromMinutes(5);
    private DateTime _lastCleanup = DateTime.UtcNow;

    /// <summary>
    /// Default gRPC client options for all pooled channels.
    /// Individual GrpcChannel instances can override these at creation time.
    /// </summary>
    public GrpcClientOptions DefaultOptions => _defaultOptions;

    /// <summary>
    /// Creates a new gRPC channel pool with default options.
    /// </summary>
    /// <param name="logger">Optional logger for pool operations.</param>
    public GrpcChannelPool(ILogger<GrpcChannelPool>? logger = null)
        : this(new GrpcClientOptions(), logger)
    {
    }

    /// <summary>
    /// Creates a new gRPC channel pool with custom options.
    /// </summary>
    /// <param name="defaultOptions">Default options for all pooled channels.</param>
    /// <param name="logger">Optional logger for pool operations.</param>
    public GrpcChannelPool(GrpcClientOptions defaultOptions, ILogger<GrpcChannelPool>? logger = null)
    {
        _defaultOptions = defaultOptions;
        _logger = logger;
    }

    /// <summary>
    /// Gets or creates a gRPC channel for the specified address.
    /// If a channel already exists for the address, it will be reused.
    /// </summary>
    /// <param name="address">gRPC service address (e.g., "https://localhost:50052").</param>
    /// <returns>gRPC channel instance.</returns>
    /// <exception cref="ArgumentException">Thrown when address is null or empty.</exception>
    public GrpcChannel GetChannel(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            throw new ArgumentException("Address cannot be null or whitespace.", nameof(address));
        }

        MaybeCleanup();

        lock (_cleanupLock)
        {
            return _channels.GetOrAdd(address, addr =>
            {
                _logger?.LogDebug("Creating new channel for address: {Address}", addr);
                
                var channel = GrpcClientBase.CreateGrpcChannel(addr, _defaultOptions);
                return new ChannelPoolEntry(channel, initialRefCount: 0);
            }).IncrementAndGetChannel();
        }
    }

    /// <summary>
    /// Gets or creates a gRPC channel with custom options.
    /// If options matches cached channel options, reuses the cached channel.
    /// Otherwise creates a new channel with the provided options.
    /// </summary>
    /// <param name="address">gRPC service address.</param>
    /// <param name="options">gRPC client options to use.</param>
    /// <returns>gRPC channel instance.</returns>
    public GrpcChannel GetChannel(string address, GrpcClientOptions options)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            throw new ArgumentException("Address cannot be null or whitespace.", nameof(address));
        }

        var cacheKey = $"{address}|{options.GetCacheKey()}";
        
        MaybeCleanup();

        lock (_cleanupLock)
        {
            return _channels.GetOrAdd(cacheKey, _ =>
            {
                _logger?.LogDebug("Creating new channel for address {Address} with custom options", address);
                
                var channel = GrpcClientBase.CreateGrpcChannel(address, options);
                return new ChannelPoolEntry(channel, initialRefCount: 0);
            }).IncrementAndGetChannel();
        }
    }

    /// <summary>
    /// Decrements the reference count for a channel.
    /// When refCount reaches zero, the channel may be cleaned up.
    /// </summary>
    /// <param name="address">gRPC service address.</param>
    public void ReturnChannel(string address)
    {
        if (string.IsNullOrWhiteSpace(address))
        {
            return;
        }

        if (_channels.TryGetValue(address, out var entry))
        {
            entry.DecrementReference();
            _logger?.LogDebug(
                "Returned channel for address: {Address}, refCount: {RefCount}",
                address,
                entry.ReferenceCount);
        }
    }

    public void ReturnChannel(string address, GrpcClientOptions options)
    {
        var cacheKey = $"{address}|{options.GetCacheKey()}";
        ReturnChannel(cacheKey);
    }

    /// <summary>
    /// Gets the number of active channels in the pool.
    /// Useful for debugging and monitoring.
    /// </summary>
    public int ActiveChannelCount => _channels.Count;

    /// <summary>
    /// Gets the total number of channel references held by all clients.
    /// </summary>
    public int TotalChannelReferences
    {
        get
        {
            int total = 0;
            foreach (var entry in _channels.Values)
            {
                total += entry.ReferenceCount;
            }
            return total;
        }
    }

    /// <summary>
    /// Clears all channels from the pool.
    /// Use this carefully - it will dispose of all channels and force new connections to be created.
    /// </summary>
    public void Clear()
    {
        foreach (var entry in _channels.Values)
        {
            entry.Dispose();
        }
        _channels.Clear();
        _logger?.LogInformation("Cleared all channels from pool");
    }

    // --- Internal Methods ---

    private void MaybeCleanup()
    {
        var now = DateTime.UtcNow;
        if (now - _lastCleanup < _cleanupInterval)
        {
            return;
        }

        lock (_cleanupLock)
        {
            now = DateTime.UtcNow;
            if (now - _lastCleanup < _cleanupInterval)
            {
                return; // Another thread already cleaned up
            }

            var toRemove = new List<string>();
            
            foreach (var kvp in _channels)
            {
                if (kvp.Value.ReferenceCount <= 0)
                {
                    kvp.Value.Dispose();
                    toRemove.Add(kvp.Key);
                }
            }

            foreach (var address in toRemove)
            {
                _channels.TryRemove(address, out _);
            }

            _lastCleanup = now;
            
            if (toRemove.Count > 0)
            {
                _logger?.LogDebug("Cleaned up {Count} unused channels from pool", toRemove.Count);
            }
        }
    }

    // --- IDisposable Implementation ---

    private bool _disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed) return;
        _disposed = true;

        if (disposing)
        {
            Clear();
        }
    }

    // --- Nested Entry Class ---

    private class ChannelPoolEntry : IDisposable
    {
        private readonly GrpcChannel _channel;
        private int _referenceCount;

        public ChannelPoolEntry(GrpcChannel channel, int initialRefCount)
        {
            _channel = channel;
            _referenceCount = initialRefCount;
        }

        public int ReferenceCount => _referenceCount;

        public GrpcChannel IncrementAndGetChannel()
        {
            Interlocked.Increment(ref _referenceCount);
            return _channel;
        }

        public void DecrementReference()
        {
            Interlocked.Decrement(ref _referenceCount);
        }

        public void Dispose()
        {
            try
            {
                _channel.Dispose();
            }
            catch
            {
                // Best effort cleanup
            }
        }
    }
}
