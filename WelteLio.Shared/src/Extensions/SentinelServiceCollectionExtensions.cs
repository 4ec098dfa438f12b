using System.Net;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Http;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Extensions;

public static class SentinelServiceCollectionExtensions
{
    /// <summary>
    /// Registers <see cref="ISentinelClient"/>; its connections check Sentinel's certificate with
    /// <see cref="InternalCaHttpHandler"/> (the mesh's CA, else <c>sentinel:caFingerprint</c>) and
    /// present this service's own certificate.
    /// </summary>
    public static IServiceCollection AddSentinelClient(this IServiceCollection services, Action<SentinelClientOptions> configure)
    {
        services.Configure(configure);
        services.AddHttpClient("sentinel")
            .ConfigurePrimaryHttpMessageHandler(provider => InternalCaHttpHandler.Create(provider, failClosed: false));
        services.TryAddSingleton<ISentinelClient, SentinelClient>();
        return services;
    }

    /// <summary>
    /// Registers this service with Sentinel while it runs (<see cref="SentinelRegistrationService"/>).
    /// Its certificate is then read from <paramref name="storagePath"/>'s <c>certs/{ServiceId}</c> by
    /// the certificate selector, which the caller points at the same path.
    /// </summary>
    public static IServiceCollection AddSentinelRegistration(this IServiceCollection services, string storagePath,
        Action<SentinelRegistrationOptions>? configure = null)
    {
        if (configure is not null)
        {
            services.Configure(configure);
        }
        services.TryAddSingleton<SentinelRegistrationService>();
        services.TryAddSingleton<ISentinelRegistrationService>(provider => provider.GetRequiredService<SentinelRegistrationService>());
        services.AddHostedService(provider => provider.GetRequiredService<SentinelRegistrationService>());
        return services;
    }

    /// <summary>
    /// The Sentinel client and this service's registration as <paramref name="serviceName"/> of
    /// <paramref name="serviceType"/>, announcing <paramref name="endpoint"/> (HTTPS) when given.
    /// </summary>
    public static IServiceCollection AddSentinelServices(this IServiceCollection services, string url, string token,
        ServiceType serviceType, string serviceName, IPEndPoint? endpoint = null, IReadOnlyList<string>? capabilities = null,
        Dictionary<string, string>? customMetadata = null)
    {
        services.AddSentinelClient(options =>
        {
            options.Url = url;
            options.Token = token;
        });
        return services.AddSentinelRegistration(new GlobalConfiguration().StoragePath, options =>
        {
            options.ServiceType = serviceType;
            options.Name = serviceName;
            options.Capabilities = [.. capabilities ?? []];
            options.CustomMetadata = customMetadata ?? [];
            if (endpoint is not null)
            {
                options.Endpoints = [new ServiceEndpoint { Type = ServiceEndpointType.Http, Endpoint = $"https://{endpoint}" }];
            }
        });
    }
}
