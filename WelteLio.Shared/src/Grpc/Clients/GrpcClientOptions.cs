namespace WelteLio.Shared.Grpc.Clients;

/// <summary>How a gRPC channel checks its server and how large its messages may be.</summary>
public class GrpcClientOptions
{
    /// <summary>Accepts any server certificate (loopback and development only).</summary>
    public bool AcceptAnyCertificate { get; set; }

    /// <summary>The DNS name the server's certificate must carry when the host name differs.</summary>
    public string? ExpectedServerCertificateName { get; set; }

    /// <summary>A CA certificate file the server's chain must contain.</summary>
    public string? CaCertificatePath { get; set; }

    /// <summary>The largest message received, in bytes; null is gRPC's default (4 MB).</summary>
    public int? MaxReceiveMessageSize { get; set; }

    /// <summary>The largest message sent, in bytes; null is unlimited.</summary>
    public int? MaxSendMessageSize { get; set; }
}
