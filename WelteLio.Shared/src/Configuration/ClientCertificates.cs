namespace WelteLio.Shared.Configuration;

/// <summary>
/// Shared mTLS client-certificate policy vocabulary used by Bellemex hosts and node-side clients.
/// </summary>
public enum ClientCertificates
{
    /// <summary>Preserve the caller's supplied certificate configuration without applying Bellemex defaults.</summary>
    None = 0,

    /// <summary>Accept, but do not require, a client certificate.</summary>
    Optional = 1,

    /// <summary>Require a client certificate and enforce CA-chain validation where the host wires it.</summary>
    Required = 2,

    /// <summary>Ask for no client certificate.</summary>
    NoCertificate = 3
}
