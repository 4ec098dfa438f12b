using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;

using StackExchange.Redis;

using WelteLio.Shared.Services.Valkey;

using WelteLio.Shared.Configuration;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// Registers the Valkey a service uses: the shared one when it is configured, otherwise the one the
/// `valkey:` section names, pinned to the service's own managed Valkey when one is given.
/// </summary>
public static class ValkeyServiceCollectionExtensions
{
    public static IServiceCollection AddServiceValkey(this IServiceCollection services, TalaryonConfiguration configuration,
        string storagePath, ManagedValkey? managed = null)
    {
        if (!SharedValkey.IsConfigured(configuration))
        {
            // The library's own service is registered first for its supporting services, then its
            // IValkeyService is replaced by the expiring one.
            services.AddValkeyService(managed?.Connection(configuration, storagePath) ?? configuration.Get<ValkeyConfiguration>(), (Action<ConfigurationOptions>?)null);
            services.RemoveAll<IValkeyService>();
            return services.AddSingleton<IValkeyService, ExpiringValkeyService>();
        }

        // Sentinel services are resolved lazily, so they only need to be registered when the
        // shared Valkey is in use.
        services.AddSingleton(provider => new SharedValkeyService(configuration, storagePath,
            provider.GetRequiredService<ISentinelClient>(),
            provider.GetRequiredService<ISentinelRegistrationService>(),
            provider.GetService<ILogger<SharedValkeyService>>()));

        // Both types resolve to the same singleton, so there is one shared connection whichever
        // type is asked for.
        return services.AddSingleton<IValkeyService>(provider => provider.GetRequiredService<SharedValkeyService>());
    }
}
