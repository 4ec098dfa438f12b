using WelteLio.Shared.Configuration;

using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Valkey;

/// <summary>What the controller needs to run a copy of Valkey for the platform's services.</summary>
public class ValkeyServerConfiguration
{
    /// <summary>Where the copy listens for connections from the services.</summary>
    [ConfigurationValue("valkey:listen")]
    public string? Listen { get; set; }

    /// <summary>The memory cap of the copy, from <c>valkey:maxMemory</c>; <c>512mb</c> when there is none.</summary>
    [ConfigurationValue("valkey:maxMemory")]
    public string MaxMemory { get; set; } = "512mb";

    /// <summary>How many seconds pass between the controller's looks at the copies.</summary>
    [ConfigurationValue("valkey:refreshSeconds")]
    public int RefreshSeconds { get; set; } = 30;

    /// <summary>The key prefix of each service type's clients, by the type's name, from <c>valkey:clients:&lt;type&gt;</c>.</summary>
    public Dictionary<string, string> Clients { get; set; } = [];

    /// <summary>Reads all values from configuration.</summary>
    public static ValkeyServerConfiguration Read(TalaryonConfiguration configuration)
    {
        // The mapped properties are read first; Clients has no map attribute and is filled below.
        var server = configuration.Get<ValkeyServerConfiguration>();

        // One lookup per ServiceType name; types with no prefix or only whitespace are left out,
        // and prefixes are trimmed.
        server.Clients = Enum.GetNames<ServiceType>()
            .Select(type => (Type: type, Prefix: configuration.GetValue<string?>($"valkey:clients:{type}")))
            .Where(client => !string.IsNullOrWhiteSpace(client.Prefix))
            .ToDictionary(client => client.Type, client => client.Prefix!.Trim(), StringComparer.OrdinalIgnoreCase);

        return server;
    }
}
