// Stand-in for the maker's toolbox (Bellemex.Toolbox / Talaryon.Toolbox): registers a service's
// configuration object so its parts can resolve it (the project passes its TalaryonConfiguration).
using Microsoft.Extensions.DependencyInjection;

namespace Bellemex.Toolbox.Services;

public static class ConfigurationServiceExtensions
{
    public static IServiceCollection AddConfigurationService<TConfiguration>(this IServiceCollection services, TConfiguration configuration)
        where TConfiguration : class
        => services.AddSingleton(configuration);
}
