using Microsoft.Extensions.Logging;
using Bellemex.Toolbox.Configuration;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Grpc.ServiceInfo;

/// <summary>
/// Builder class for constructing GrpcServiceInfoResponse objects.
/// Provides helpers for building service info responses with
/// servicename, version, readiness, and optional capabilities.
/// </summary>
public class ServiceInfoBuilder
{
    private readonly BellemexConfiguration _configuration;
    private readonly SentinelRegistrationService? _sentinelRegistrationService;
    private readonly ILogger? _logger;

    // ==================== INITIALIZATION ====================

    /// <summary>
    /// Initializes a new ServiceInfoBuilder.
    /// </summary>
    /// <param name="configuration">The service configuration.</param>
    /// <param name="sentinelRegistrationService">Optional registration service for service ID.</param>
    /// <param name="logger">Optional logger.</param>
    public ServiceInfoBuilder(
        BellemexConfiguration configuration,
        SentinelRegistrationService? sentinelRegistrationService = null,
        ILogger? logger = null)
    {
        _configuration = configuration;
        _sentinelRegistrationService = sentinelRegistrationService;
        _logger = logger;
    }

    // ==================== VERSION RESOLUTION ====================

    /// <summary>
    /// Gets the version string for a service type using reflection.
    /// This uses the AssemblyVersion defined in the .csproj file.
    /// </summary>
    /// <param name="type">The type to get version for.</param>
    /// <returns>Version string or "1.0.0" if reflection fails.</returns>
    public static string GetVersion(Type type)
    {
        // Any exception from reflection is swallowed and reported as the default version.
        try
        {
            var version = type.Assembly.GetName().Version;
            return version?.ToString() ?? "1.0.0";
        }
        catch
        {
            return "1.0.0";
        }
    }

    /// <summary>
    /// Gets the version string for a generic type parameter.
    /// </summary>
    /// <typeparam name="T">Type to get version for.</typeparam>
    /// <returns>Version string or "1.0.0" if reflection fails.</returns>
    public static string GetVersion<T>() => GetVersion(typeof(T));

    // ==================== CONFIGURATION DEFAULTS ====================

    /// <summary>
    /// Gets the service ID from registration or generates a new one if not available.
    /// </summary>
    public string GetServiceId()
    {
        // Without a registration service or its ServiceId, a fresh 32-hex-digit GUID is made on
        // every call. Repeated calls then return different IDs, so call once and keep the result
        // where a stable ID matters.
        return _sentinelRegistrationService?.ServiceId ?? Guid.NewGuid().ToString("N");
    }

    /// <summary>
    /// Gets the host from the environment.
    /// </summary>
    public string GetHostName()
    {
        return Environment.MachineName;
    }

    /// <summary>
    /// Gets the port from parent configuration.
    /// </summary>
    public int GetPort()
    {
        // Reads GlobalConfiguration on every call; nothing is cached here.
        return _configuration.Get<GlobalConfiguration>().Port;
    }

    /// <summary>
    /// Gets the global configuration.
    /// </summary>
    public GlobalConfiguration GetGlobalConfiguration()
    {
        return _configuration.Get<GlobalConfiguration>();
    }

    // ==================== RESPONSE BUILDING ====================

    /// <summary>
    /// Builds a service info response from the given values.
    /// </summary>
    /// <typeparam name="TResponse">The response type to build (e.g., GrpcServiceInfoResponse).</typeparam>
    /// <param name="responseFactory">Factory function to create the response instance.</param>
    /// <param name="serviceId">The service ID.</param>
    /// <param name="host">The host name.</param>
    /// <param name="port">The port.</param>
    /// <param name="version">The version string.</param>
    /// <param name="isReady">The readiness state.</param>
    /// <returns>A new response instance of type TResponse.</returns>
    public TResponse BuildServiceInfoResponse<TResponse>(
        Func<string, string, int, string, bool, TResponse> responseFactory,
        string serviceId,
        string host,
        int port,
        string version,
        bool isReady)
    {
        // Arguments are passed through unchanged in the order serviceId, host, port, version,
        // isReady. The factory must take them in that order, since the two strings and host cannot
        // be told apart by type.
        return responseFactory(
            serviceId,
            host,
            port,
            version,
            isReady);
    }

    /// <summary>
    /// Builds a service info response and also sets the capabilities list.
    /// This is a convenience method for service info responses that need capabilities.
    /// </summary>
    /// <typeparam name="TResponse">The response type to build.</typeparam>
    /// <param name="responseFactory">Factory function to create the response instance.</param>
    /// <param name="capabilities">List of capability strings to add.</param>
    /// <param name="capabilitiesPropertySetter">Action to set the capabilities on the response.</param>
    /// <param name="serviceId">The service ID.</param>
    /// <param name="host">The host name.</param>
    /// <param name="port">The port.</param>
    /// <param name="version">The version string.</param>
    /// <param name="isReady">The readiness state.</param>
    /// <returns>A new response instance of type TResponse.</returns>
    public TResponse BuildServiceInfoResponseWithCapabilities<TResponse>(
        Func<string, string, int, string, bool, TResponse> responseFactory,
        IEnumerable<string> capabilities,
        Action<TResponse, IEnumerable<string>> capabilitiesPropertySetter,
        string serviceId,
        string host,
        int port,
        string version,
        bool isReady)
    {
        // The response exists before capabilities are applied, so the factory need not know about
        // capabilities.
        var response = responseFactory(
            serviceId,
            host,
            port,
            version,
            isReady);

        // The sequence is handed over as given and is not enumerated here, so a lazy sequence is
        // evaluated by the setter.
        capabilitiesPropertySetter(response, capabilities);

        return response;
    }
}
