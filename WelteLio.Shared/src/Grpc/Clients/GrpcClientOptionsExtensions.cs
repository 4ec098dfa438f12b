using Grpc.Net.Client;

namespace WelteLio.Shared.Grpc.Clients;

/// <summary>
/// Extension methods for GrpcClientOptions to support channel pooling.
/// </summary>
public static class GrpcClientOptionsExtensions
{
    /// <summary>
    /// Computes a cache key for GrpcClientOptions to determine if channels can be shared.
    /// Only considers options that affect how the channel is created.
    /// </summary>
    public static string GetCacheKey(this GrpcClientOptions options)
    {
        // Build cache key from the security and message size options
        var parts = new List<string>
        {
            options.AcceptAnyCertificate.ToString(),
            options.ExpectedServerCertificateName ?? string.Empty,
            options.CaCertificatePath ?? string.Empty,
            options.MaxReceiveMessageSize.ToString(),
            options.MaxSendMessageSize.ToString()
        };

        // Only the security and message-size options feed the key, so options differing elsewhere
        // share one channel. A null and an empty certificate name or path give the same part, e.g.
        // "False|||100|200".
        return string.Join("|", parts);
    }
}
