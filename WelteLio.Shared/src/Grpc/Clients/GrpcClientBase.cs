using System.Net.Http;
using Grpc.Net.Client;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Grpc.Clients;

/// <summary>
/// Base class for all WelteLio service gRPC clients.
/// Provides shared functionality for channel management and disposal.
/// </summary>
public abstract class GrpcClientBase : IServiceClient, IDisposable
{
    // --- Dispose Pattern ---

    private bool _disposed;

    // --- Protected State ---

    protected readonly GrpcChannel _channel;
    protected readonly ISentinelClient? _sentinelClient;
    
    // --- Properties ---
    
    public string ServiceAddress { get; set; } = string.Empty;
    public string ServiceId { get; set; } = string.Empty;
    protected GrpcClientOptions Options { get; } = new GrpcClientOptions();

    // --- Initialization ---

    /// <summary>
    /// Initializes a gRPC client with a service address.
    /// </summary>
    /// <param name="address">gRPC service address (e.g., "https://192.168.1.100:50052").</param>
    /// <param name="sentinelClient">Optional Sentinel client.</param>
    /// <param name="options">Optional gRPC client options.</param>
    protected GrpcClientBase(
        string address,
        ISentinelClient? sentinelClient = null,
        GrpcClientOptions? options = null)
    {
        _sentinelClient = sentinelClient;
        ServiceAddress = address;
        
        if (options != null)
        {
            Options = options;
        }

        _channel = CreateGrpcChannel(address, Options);
    }

    /// <summary>
    /// Initializes a gRPC client with an existing channel.
    /// </summary>
    /// <remarks>
    /// The service address is taken from the channel's target.
    /// </remarks>
    protected GrpcClientBase(
        GrpcChannel channel,
        ISentinelClient? sentinelClient = null,
        GrpcClientOptions? options = null)
    {
        _channel = channel;
        _sentinelClient = sentinelClient;
        ServiceAddress = channel.Target;
        
        if (options != null)
        {
            Options = options;
        }
    }

    // --- Channel Creation ---

    /// <summary>
    /// Creates a gRPC channel with configurable security options.
    /// </summary>
    /// <remarks>
    /// Supports server validation modes:
    /// - Standard: Uses built-in .NET certificate validation (HTTPS)
    /// - Loopback: Accepts any certificate (localhost dev)
    /// - MutualAuth: Validates against specific Bellemex Server certificate
    /// 
    /// When AcceptAnyCertificate is true (dev mode), sets up a validation callback.
    /// When MutualAuth is used, validates against the expected certificate name or the CA certificate's thumbprint.
    /// </remarks>
    public static GrpcChannel CreateGrpcChannel(string address, GrpcClientOptions options)
    {
        var handler = new HttpClientHandler();

        if (options.AcceptAnyCertificate)
        {
            // Loopback/dev mode: Accept any server certificate
            handler.ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator;
        }
        else if (!string.IsNullOrEmpty(options.ExpectedServerCertificateName))
        {
            // MutualAuth mode: Validate by Common Name (DNS name)
            handler.ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                    return true;

                // Only a host-name mismatch may be overridden; the chain itself must be valid
                if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.RemoteCertificateNameMismatch)
                    return false;

                // Allow the specific Bellemex Server certificate
                if (certificate != null && 
                    certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.DnsName, false).Equals(
                        options.ExpectedServerCertificateName, 
                        StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }

                return false;
            };
        }
        else if (!string.IsNullOrEmpty(options.CaCertificatePath) && File.Exists(options.CaCertificatePath))
        {
            // MutualAuth mode: Validate against specific CA certificate file
            var caCert = new System.Security.Cryptography.X509Certificates.X509Certificate2(options.CaCertificatePath);
            
            // Custom validation callback to validate against the Server certificate
            handler.ServerCertificateCustomValidationCallback = (sender, certificate, chain, sslPolicyErrors) =>
            {
                if (sslPolicyErrors == System.Net.Security.SslPolicyErrors.None)
                    return true;

                // Only chain errors may be overridden; name mismatches and other errors are rejected
                if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.RemoteCertificateChainErrors)
                    return false;

                // Allow the certificate if it chains validly to the configured CA
                if (certificate != null && chain != null)
                {
                    using var caChain = new System.Security.Cryptography.X509Certificates.X509Chain();
                    caChain.ChainPolicy.TrustMode = System.Security.Cryptography.X509Certificates.X509ChainTrustMode.CustomRootTrust;
                    caChain.ChainPolicy.CustomTrustStore.Add(caCert);
                    caChain.ChainPolicy.RevocationMode = System.Security.Cryptography.X509Certificates.X509RevocationMode.NoCheck;
                    // The intermediates the server sent are in the chain built for the handshake.
                    foreach (var element in chain.ChainElements)
                        caChain.ChainPolicy.ExtraStore.Add(element.Certificate);
                    // With the CA as the only trusted root, a chain that builds ends at the CA.
                    return caChain.Build(certificate);
                }

                return false;
            };
        }
        // Standard mode: No custom callback - uses default .NET validation

        var httpClient = new HttpClient(handler);

        return GrpcChannel.ForAddress(address, new GrpcChannelOptions
        {
            HttpClient = httpClient,
            DisposeHttpClient = true,
            MaxReceiveMessageSize = options.MaxReceiveMessageSize,
            MaxSendMessageSize = options.MaxSendMessageSize
        });
    }

    /// <summary>
    /// Gets the underlying gRPC channel for advanced scenarios.
    /// </summary>
    public GrpcChannel Channel => _channel;

    // --- Dispose Pattern ---

    /// <summary>
    /// Releases the underlying channel.
    /// </summary>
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
