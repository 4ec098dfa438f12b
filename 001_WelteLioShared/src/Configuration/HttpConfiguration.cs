using System.Net;

namespace WelteLio.Shared.Configuration;

/// <summary>A service's HTTP listeners (<c>http:</c> in its configuration) and who may reach them.</summary>
public class HttpConfiguration
{
    /// <summary>The public listeners, <c>ip:port</c> each.</summary>
    [ConfigurationValue("http:endpoint")]
    public List<string> Endpoint { get; set; } = [];

    /// <summary>The listeners for the platform's own services, <c>ip:port</c> each.</summary>
    [ConfigurationValue("http:internalEndpoint")]
    public List<string> InternalEndpoint { get; set; } = [];

    /// <summary>The addresses or networks (CIDR) that may connect; empty, every source may.</summary>
    [ConfigurationValue("http:allowFrom")]
    public List<string> AllowFrom { get; set; } = [];

    public IReadOnlyList<IPEndPoint> Listeners => Endpoint.Select(IPEndPoint.Parse).ToList();

    public IReadOnlyList<IPEndPoint> InternalListeners => InternalEndpoint.Select(IPEndPoint.Parse).ToList();
}

/// <summary>A service's gRPC listeners (<c>grpc:</c> in its configuration) and who may reach them.</summary>
public class GrpcConfiguration
{
    /// <summary>The listeners, <c>ip:port</c> each.</summary>
    [ConfigurationValue("grpc:endpoint")]
    public List<string> Endpoint { get; set; } = [];

    /// <summary>The addresses or networks (CIDR) that may connect; empty, every source may.</summary>
    [ConfigurationValue("grpc:allowFrom")]
    public List<string> AllowFrom { get; set; } = [];

    public IReadOnlyList<IPEndPoint> Listeners => Endpoint.Select(IPEndPoint.Parse).ToList();
}

/// <summary>Settings every service shares.</summary>
public class GlobalConfiguration
{
    /// <summary>Where the service keeps its data.</summary>
    [ConfigurationValue("storage:path")]
    public string StoragePath { get; set; } = "/var/lib/weltelio";
}
