namespace WelteLio.Shared.Http;

using Microsoft.Extensions.DependencyInjection;
using WelteLio.Shared.Configuration;

/// <summary>
/// Registers an app class's <see cref="HttpAppDefaults"/> so the host can read
/// them back via <see cref="AppDefaults"/>.
/// </summary>
public static class HttpAppDefaultsExtensions
{
    /// <summary>
    /// Adds another descriptor; earlier registrations stay.
    /// </summary>
    public static IServiceCollection AddHttpAppDefaults(this IServiceCollection services, HttpAppDefaults defaults) =>
        services.AddSingleton(defaults);

    /// <summary>The most recently registered <see cref="HttpAppDefaults"/>, or null.</summary>
    public static HttpAppDefaults AppDefaults(this IServiceCollection services) =>
        services.LastOrDefault(d => d.ServiceType == typeof(HttpAppDefaults))?.ImplementationInstance as
            HttpAppDefaults;

    /// <summary>
    /// Applies an app's <see cref="HttpAppDefaults"/> to a loaded <see cref="HttpConfiguration"/>: rate limiting
    /// only where its setting was unset, the rate-limited paths only where none are configured.
    /// </summary>
    public static HttpConfiguration WithAppDefaults(
        this HttpConfiguration configuration,
        HttpAppDefaults? defaults)
    {
        if (defaults is null)
        {
            return configuration;
        }

        // Null means unset; an explicit false is kept.
        if (configuration.RateLimitingSetting is null)
        {
            configuration.RateLimitingSetting = defaults.RateLimiting;
        }

        // An empty list counts as unset, so it is replaced too.
        if (configuration.RateLimitPaths.Count == 0)
        {
            // Copied so the configuration never aliases the static default list.
            configuration.RateLimitPaths = [.. defaults.RateLimitPaths];
        }

        return configuration;
    }
}
