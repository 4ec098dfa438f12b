/*
 * Builds the provisional configuration text a new service starts with. Only the valkey module gets
 * real settings: a listen address picked from the host's private addresses on port 6390, a memory
 * cap and an empty clients map. Any other module gets a single header comment line. The template
 * is a plain raw string, so its {name} and {host} placeholders are filled in afterwards by string
 * replacement.
 */
using System.Linq;
using System.Net;
using System.Net.Sockets;
using WelteLio.CLI.Exceptions;

namespace WelteLio.CLI.Services;

/// <summary>
/// What a service is started with as its configuration's provisional content.
/// </summary>
public static class StartingConfig
{
    /// <summary>
    /// The configuration a service of this module is started with: Valkey's listens on this host's private
    /// address; every other module's is a header comment only.
    /// </summary>
    public static string For(string module, string name, IReadOnlyList<IPAddress> privateAddresses)
    {
        // The match ignores case, so a module given as "Valkey" or "VALKEY" also gets the Valkey
        // configuration.
        if (!string.Equals(module, "valkey", StringComparison.OrdinalIgnoreCase))
        {
            return $"# Configuration for {name}\n";
        }

        // Takes the first IPv4 address, then the first address of any family; an empty list throws
        // a user error telling the operator to set valkey:listen in their own configuration.
        IPAddress listen = privateAddresses.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)
                           ?? privateAddresses.FirstOrDefault()
                           ?? throw new UserErrorException(
                               "This host has no address on a private network (10.x, 172.16-31.x, 192.168.x, " +
                               "fd00::/8): the shared Valkey listens there only. Give its address in a " +
                               "configuration of your own (--config, valkey:listen).");
        string host = listen.AddressFamily == AddressFamily.InterNetworkV6 ? $"[{listen}]" : listen.ToString();

        // This string is not interpolated, so the {} after clients stays a literal empty YAML
        // mapping; only {name} and {host} are replaced.
        return """
               # Configuration for {name}: the shared Valkey (plan/Plan-shared-valkey.md)
               valkey:
                 # The host's private address - never a public or wildcard one. `weltelio host harden` opens the port to the
                 # private network only.
                 listen: {host}:6390
                 # Full, it refuses writes rather than evicting another service's keys.
                 maxMemory: 512mb
                 # Service type -> key prefix, e.g. MAL: mal and Memory: memory. One ACL user per service of these types, from
                 # Sentinel's certificates; a type not named here gets none.
                 clients: {}
               # Without an HTTP listener the module's /health is on a Unix socket in its storage. For Status' probe give it an
               # internal one - and allowFrom naming Status' host, or `weltelio host harden` opens that port to every source.
               # http:
               #   internalEndpoint: {host}:5080
               #   allowFrom: [ 10.0.0.9/32 ]

               """
            .Replace("{name}", name)
            .Replace("{host}", host);
    }
}
