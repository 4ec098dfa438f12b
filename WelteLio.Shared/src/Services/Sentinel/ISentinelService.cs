using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel
{
    /// <summary>
    /// Service for interacting with the Sentinel API
    /// </summary>
    public interface ISentinelService
    {
        /// <summary>
        /// Gets the associated options object
        /// </summary>
        public SentinelServiceOptions Options { get; }

        /// <summary>
        /// Registers a service with Sentinel
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<ServiceInfo> RegisterServiceAsync(ServiceRegistrationRequest request, CancellationToken cancellationToken = default);

        /// <summary>
        /// Sends a heartbeat to Sentinel for a registered service
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<bool> ServiceHeartbeatAsync(string serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Unregisters a service from Sentinel
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<bool> UnregisterServiceAsync(string serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves information about a registered service
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<ServiceInfo> GetServiceAsync(string serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of registered services
        /// </summary>
        /// <param name="type"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<ServiceInfo>> GetServicesAsync(string type = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of registered Forge nodes
        /// </summary>
        /// <param name="capability"></param>
        /// <param name="host"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<ServiceInfo>> GetRegisteredNodesAsync(string capability = null, string host = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a registered Forge node by identifier
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<ServiceInfo> GetRegisteredNodeAsync(string nodeId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of registered Forge apps
        /// </summary>
        /// <param name="capability"></param>
        /// <param name="host"></param>
        /// <param name="appName"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<ServiceInfo>> GetRegisteredAppsAsync(string capability = null, string host = null, string appName = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a registered Forge app by identifier
        /// </summary>
        /// <param name="appId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<ServiceInfo> GetRegisteredAppAsync(string appId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of registered OmniSource services
        /// </summary>
        /// <param name="capability"></param>
        /// <param name="host"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<ServiceInfo>> GetRegisteredOmniSourcesAsync(string capability = null, string host = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a registered OmniSource service by identifier
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<ServiceInfo> GetRegisteredOmniSourceAsync(string serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of registered Gateway services
        /// </summary>
        /// <param name="host"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<ServiceInfo>> GetRegisteredGatewaysAsync(string host = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a registered Gateway service by identifier
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<ServiceInfo> GetRegisteredGatewayAsync(string serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Requests a new token from Sentinel
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="tokenType"></param>
        /// <param name="requiredCapabilities"></param>
        /// <param name="expiration"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<Token> RequestTokenAsync(string serviceId, TokenType tokenType = TokenType.Access, List<string> requiredCapabilities = null, TimeSpan? expiration = null, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of tokens from Sentinel
        /// </summary>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<Token>> GetTokensAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of tokens for a specific service from Sentinel
        /// </summary>
        /// <param name="serviceId"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<Token>> GetTokensForServiceAsync(string serviceId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Retrieves a list of tokens of a specific type from Sentinel
        /// </summary>
        /// <param name="type"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<List<Token>> GetTokensByTypeAsync(TokenType type, CancellationToken cancellationToken = default);

        /// <summary>
        /// Revokes a token with Sentinel
        /// </summary>
        /// <param name="tokenValue"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        public Task<bool> RevokeTokenAsync(string tokenValue, CancellationToken cancellationToken = default);
    }
}
