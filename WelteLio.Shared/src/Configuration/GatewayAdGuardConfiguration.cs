using System.Buffers.Binary;
using System.Net.Sockets;
using WelteLio.Shared.Valkey;

namespace WelteLio.Shared.Configuration;

/// Where the gateway's AdGuardHome is reached, and which clients it admits.
public class GatewayAdGuardConfiguration
{
    /// <summary>
    /// The default port for reaching AdGuardHome; the setting can replace it.
    /// </summary>
    public const int DefaultPort = 5353;

    [ConfigurationValue("gateway:adguard:port")]
    public int Port { get; set; } = DefaultPort;

    /// Each entry a single IP, added to the client list.
    [ConfigurationValue("gateway:adguard:allowFrom")]
    public List<string> AllowFrom { get; set; } = [];
}
