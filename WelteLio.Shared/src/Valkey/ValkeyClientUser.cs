
namespace WelteLio.Shared.Valkey;

/// <summary>A service's Valkey account: which service it is, its type, and the key prefix it works under.</summary>
public sealed record ValkeyClientUser(string ServiceId, string Type, string Prefix)
{
    /// <summary>The name of the service's account on the copy.</summary>
    public string Name => ValkeyServer.UserOf(ServiceId);
}
