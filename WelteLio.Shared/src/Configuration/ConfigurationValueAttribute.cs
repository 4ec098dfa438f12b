namespace WelteLio.Shared.Configuration;

/// <summary>
/// Attribute to mark properties that should be populated from configuration values.
/// </summary>
[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
public sealed class ConfigurationValueAttribute : Attribute
{
    /// <summary>
    /// Gets or sets the configuration key name for this property.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this configuration value is required.
    /// </summary>
    public bool IsRequired { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationValueAttribute"/> class.
    /// </summary>
    /// <param name="name">The configuration key name.</param>
    public ConfigurationValueAttribute(string name)
    {
        // Kept as written and normalized only at lookup, so "valkey:connectTimeout" matches the
        // stored key "valkey_connect_timeout".
        Name = name;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ConfigurationValueAttribute"/> class.
    /// </summary>
    public ConfigurationValueAttribute()
    {
    }
}
