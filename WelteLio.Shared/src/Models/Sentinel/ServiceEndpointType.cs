namespace WelteLio.Shared.Models.Sentinel;

/// <summary>
/// Endpoint type tags a service publishes in its management REST
/// registration. Decides which scraper a metrics aggregator (e.g.
/// Chronograph) uses against the endpoint.
/// </summary>
public static class ServiceEndpointType
{
    /// <summary>gRPC service; scraper probes <c>grpc.health.v1.Health</c>.</summary>
    public const string Grpc = "grpc";

    /// <summary>HTTP service; scraper sends <c>GET /health</c>.</summary>
    public const string Http = "http";

    /// <summary>
    /// Internal-only HTTP service that listens on a separate port from the API,
    /// whose sole purpose is to answer health probes (Prometheus exporters).
    /// Scrapers can prefer this subtype for the rolled-up health signal without
    /// also hammering every API endpoint.
    /// </summary>
    public const string HttpInternal = "http-internal";

    /// <summary>TCP-only Valkey/Redis service; scraper sends <c>PING</c>.</summary>
    public const string Valkey = "valkey";
}
