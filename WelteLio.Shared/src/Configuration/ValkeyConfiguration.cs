namespace WelteLio.Shared.Configuration;

/// <summary>
/// Configuration settings for Valkey cache.
/// </summary>
public class ValkeyConfiguration
{
    /// <summary>
    /// Gets or sets the Valkey/Redis host.
    /// </summary>
    [ConfigurationValue("valkey:host")]
    public string Host { get; set; } = "localhost";

    /// <summary>
    /// Gets or sets the Valkey/Redis port.
    /// </summary>
    [ConfigurationValue("valkey:port")]
    public int Port { get; set; } = 6379;

    /// <summary>
    /// Gets or sets the ACL user name for Valkey/Redis authentication (null: the default user).
    /// </summary>
    [ConfigurationValue("valkey:user")]
    public string? User { get; set; } = null;

    /// <summary>
    /// Gets or sets the password for Valkey/Redis authentication.
    /// </summary>
    [ConfigurationValue("valkey:password")]
    public string? Password { get; set; } = null;

    /// <summary>
    /// Gets or sets the database number to use.
    /// </summary>
    [ConfigurationValue("valkey:database")]
    public int Database { get; set; } = 0;

    /// <summary>
    /// Gets or sets whether to use SSL/TLS for the connection.
    /// </summary>
    [ConfigurationValue("valkey:ssl")]
    public bool Ssl { get; set; } = false;

    /// <summary>
    /// Gets or sets the connection timeout in milliseconds.
    /// </summary>
    [ConfigurationValue("valkey:connectTimeout")]
    public int ConnectTimeout { get; set; } = 5000;

    /// <summary>
    /// Gets or sets the sync timeout in milliseconds.
    /// </summary>
    [ConfigurationValue("valkey:syncTimeout")]
    public int SyncTimeout { get; set; } = 5000;
}
