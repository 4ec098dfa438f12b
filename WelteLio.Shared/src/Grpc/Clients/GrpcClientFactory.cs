namespace WelteLio.Shared.Grpc.Clients;

/// <summary>
/// Creates gRPC service clients: a new client is handed this factory, its endpoint and the service id
/// it talks to, and takes its channel from the shared pool.
/// </summary>
public class GrpcClientFactory
{
    public GrpcClientFactory(GrpcChannelPool channelPool, GrpcTokenManager tokenManager)
    {
        ChannelPool = channelPool;
        TokenManager = tokenManager;
    }

    /// <summary>The pool the clients take their channels from.</summary>
    public GrpcChannelPool ChannelPool { get; }

    /// <summary>The service tokens the clients call with.</summary>
    public GrpcTokenManager TokenManager { get; }

    /// <summary>A new client of <typeparamref name="T"/> for the service at <paramref name="endpoint"/>.</summary>
    public async Task<T> CreateClientAsync<T>(string endpoint, string serviceId, CancellationToken cancellationToken = default)
        where T : IGrpcServiceClient, new()
    {
        var client = new T();
        await client.InitializeAsync(this, endpoint, serviceId, cancellationToken);
        return client;
    }
}
