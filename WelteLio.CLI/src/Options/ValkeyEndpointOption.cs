using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// Where an existing Valkey is for Sentinel: host:port, no protocol. Without it Sentinel runs its own.
/// </summary>
public class ValkeyEndpointOption : Option<string?>
{
    public ValkeyEndpointOption()
        : base("--valkey-endpoint")
    {
        Description = "host:port of a Valkey of your own for Sentinel. Without it, Sentinel runs its own (rootless " +
                      "Docker, bound to 127.0.0.1) - no other service may share Sentinel's Valkey.";
    }
}
