using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using WelteLio.Shared.Services.Identity;

namespace WelteLio.Shared.Extensions;

public static class IdentityServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="IIdentityClient"/> reaching the Identity that Sentinel lists (the
    /// Sentinel client must be registered too).
    /// </summary>
    public static IServiceCollection AddSentinelDiscoveredIdentityClient(this IServiceCollection services)
    {
        services.AddHttpClient(SentinelDiscoveredAppCredentialClient.HttpClientName);
        services.TryAddSingleton<IIdentityClient, SentinelDiscoveredIdentityClient>();
        return services;
    }
}
