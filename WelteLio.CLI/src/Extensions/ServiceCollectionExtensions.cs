/*
 * Registers the CLI's services for dependency injection: configuration and storage services as
 * singletons, most domain services as transient, plus typed, default and named HttpClients.
 * ISentinelClient is a singleton assembled from the Sentinel config and the HttpClient factory
 * when it is first resolved.
 */
using System.Net.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Services;
using WelteLio.Shared.Http;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Extensions;

public static class ServiceCollectionExtensions
{
    public static IServiceCollection AddCliServices(this IServiceCollection services)
    {
        services.AddSingleton<IStorageService, StorageService>();
        services.AddSingleton<IErrorService, ErrorService>();
        services.AddSingleton<ICliConfigService, CliConfigService>();
        services.AddSingleton<IRegistryConfigService, RegistryConfigService>();
        services.AddSingleton<ISentinelConfigService, SentinelConfigService>();

        services.AddHttpClient<IRegistryService, RegistryService>();
        // Makes the default IHttpClientFactory available, which the ISentinelClient factory below
        // resolves.
        services.AddHttpClient();

        // Registered as transient because AddHttpMessageHandler needs a new handler instance for
        // each pipeline the factory builds.
        services.AddTransient<IdentityTokenHandler>();

        // The Sentinel client trusts only the configured root and carries the Identity token
        services.AddHttpClient("sentinel")
            .ConfigurePrimaryHttpMessageHandler(provider => PinnedRootHttpHandler.Create(
                () => provider.GetRequiredService<ICliConfigService>().Load().SentinelCaFingerprint))
            .AddHttpMessageHandler<IdentityTokenHandler>();

        // Built on first resolution and then kept; a missing Sentinel URL throws
        // UserErrorException (exit code 1) only at that point, so commands that never use Sentinel
        // don't need one configured. A missing token becomes an empty string.
        services.AddSingleton<ISentinelClient>(provider =>
        {
            var sentinelConfig = provider.GetRequiredService<ISentinelConfigService>();
            var httpClientFactory = provider.GetRequiredService<IHttpClientFactory>();
            var logger = provider.GetService<ILogger<SentinelClient>>();

            var options = new SentinelClientOptions
            {
                Url = sentinelConfig.GetSentinelUrl()
                    ?? throw new UserErrorException("No Sentinel URL configured - run 'config set --sentinel-url <url>' first."),
                Token = sentinelConfig.GetSentinelToken() ?? "",
                RequestTimeoutSeconds = 30
            };

            return new SentinelClient(Microsoft.Extensions.Options.Options.Create(options), httpClientFactory, logger);
        });

        services.AddTransient<ITokenService, TokenService>();
        services.AddTransient<IIdentityAuthService, IdentityAuthService>();
        services.AddTransient<IIdentitySessionService, IdentitySessionService>();

        // ReleaseTrust is rebuilt from a fresh config load each time it is resolved.
        services.AddTransient<ReleaseTrust>(provider =>
            ReleaseTrust.From(provider.GetRequiredService<ICliConfigService>().Load()));

        services.AddTransient<IModuleService, ModuleService>();
        services.AddTransient<IModuleManifestService, ModuleManifestService>();
        services.AddTransient<IServiceService, ServiceService>();
        services.AddTransient<ISystemService, SystemService>();
        services.AddTransient<ICertificateService, CertificateService>();

        return services;
    }
}
