namespace WelteLio.CLI.Models;

/// <summary>
/// Represents a certificate on the host (Let's Encrypt or self-signed).
/// </summary>
public class Certificate
{
    /// <summary>
    /// The hostname this certificate is for.
    /// </summary>
    public string? Hostname { get; set; }

    /// <summary>
    /// Path to the certificate file (fullchain).
    /// </summary>
    public string? CertPath { get; set; }

    /// <summary>
    /// Path to the private key file.
    /// </summary>
    public string? KeyPath { get; set; }

    /// <summary>
    /// Certificate creation date.
    /// </summary>
    public DateTime? CreatedDate { get; set; }

    /// <summary>
    /// Certificate expiration date.
    /// </summary>
    public DateTime? ExpiryDate { get; set; }

    /// <summary>
    /// Whether the certificate is valid (not expired).
    /// </summary>
    public bool IsValid { get; set; }
}
