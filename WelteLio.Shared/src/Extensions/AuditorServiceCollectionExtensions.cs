using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Grpc.Clients;
using WelteLio.Shared.Logging;
using WelteLio.Shared.Models.Auditor;
using WelteLio.Shared.Services.Auditor;

namespace WelteLio.Shared.Extensions;

public static class AuditorServiceCollectionExtensions
{
    /// <summary>
    /// Registers audit delivery to Auditor: the queue, <see cref="IAuditorService"/> over HTTP with
    /// Auditor found through Sentinel (which must be registered too), and the sender that empties the
    /// queue. Entries are tagged with <paramref name="serviceId"/> and <paramref name="source"/>.
    /// </summary>
    public static IServiceCollection AddAuditorService(this IServiceCollection services, TalaryonConfiguration configuration,
        string? serviceId = null, string source = "logging")
    {
        services.Configure<AuditorLoggerOptions>(options =>
        {
            options.ServiceId = serviceId ?? options.ServiceId;
            options.Source = source;
        });

        services.AddHttpClient("auditor");
        services.TryAddSingleton(provider => new AuditLogQueue(provider.GetRequiredService<IOptions<AuditorLoggerOptions>>().Value.MaxQueueSize));
        services.TryAddSingleton<GrpcTokenManager>();
        services.TryAddSingleton<IAuditorConnection, SentinelAuditorConnection>();
        services.TryAddSingleton<IAuditorService, AuditorService>();
        services.AddHostedService<AuditLogSender>();
        return services;
    }
}
