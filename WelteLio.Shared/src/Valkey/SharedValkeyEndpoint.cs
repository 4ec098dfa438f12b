using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// Where this installation's shared Valkey is, as a registered service advertises it in its `valkey`
/// endpoint, and which registered service advertises it.
/// </summary>
/// <param name="Host">The hostname or address, with IPv6 brackets removed.</param>
/// <param name="Port">The advertised port.</param>
/// <param name="ServiceId">The registered service that advertises it.</param>
public sealed record SharedValkeyEndpoint(string Host, int Port, string ServiceId)
{
    /// <summary>
    /// The first `rediss://` Valkey endpoint with a port that any of the services advertises, or null
    /// when none carries one.
    /// </summary>
    public static SharedValkeyEndpoint? From(IEnumerable<ServiceInfo> services)
    {
        foreach (var service in services)
        {
            // Only each service's first 'valkey' endpoint is looked at; services come in the order
            // given and the first match wins.
            var endpoint = service.Endpoints.FirstOrDefault(e => e.Type == "valkey")?.Endpoint;
            // Only 'rediss' (TLS) qualifies, and a missing port gives Port -1, which is rejected
            // here.
            if (Uri.TryCreate(endpoint, UriKind.Absolute, out var uri) && uri.Scheme == "rediss" && uri.Port > 0)
            {
                // An IPv6 host such as "[::1]" becomes "::1", the form the connection and the TLS
                // host name expect.
                return new(uri.Host.Trim('[', ']'), uri.Port, service.Id);
            }
        }

        return null;
    }
}
