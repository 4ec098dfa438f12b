namespace WelteLio.CLI.Services;

/// <summary>
/// Levels that DNS-related progress can be reported at.
/// </summary>
public enum DnsLog
{
    Info,
    Success,
    Warning
}

public interface ICertificateService
{
    /// <summary>
    /// Create a certificate for the specified hostname
    /// </summary>
    Task<Models.Certificate> CreateCertificateAsync(string hostname, bool useRsa = false);

    /// <summary>
    /// Create a self-signed certificate for a hostname that cannot be validated externally
    /// </summary>
    Task<Models.Certificate> CreateSelfSignedCertificateAsync(string hostname, int validYears = 5);

    /// <summary>
    /// Get all certificates
    /// </summary>
    Task<IReadOnlyList<Models.Certificate>> GetCertificatesAsync();

    /// <summary>
    /// Delete a certificate
    /// </summary>
    Task DeleteCertificateAsync(string hostname);

    /// <summary>
    /// Renew a certificate
    /// </summary>
    Task<Models.Certificate> RenewCertificateAsync(string hostname);

    /// <summary>
    /// Check and renew all certificates that need renewal
    /// </summary>
    Task<IReadOnlyList<Models.Certificate>> RenewAllCertificatesAsync();

    /// <summary>
    /// Check if a certificate needs renewal based on its expiration date
    /// </summary>
    Task<bool> ShouldRenewCertificateAsync(string certPath, int minDaysValid = 45);

    /// <summary>
    /// Ensure renewal cron job exists
    /// </summary>
    Task EnsureRenewalCronJobExistsAsync();
}
