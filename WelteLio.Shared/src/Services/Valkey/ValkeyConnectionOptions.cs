using Microsoft.Extensions.DependencyInjection;
using StackExchange.Redis;
using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Services.Valkey;

/// <summary>The StackExchange.Redis connection options a <see cref="ValkeyConfiguration"/> describes.</summary>
public static class ValkeyConnectionOptions
{
    /// <summary>The options for <paramref name="valkey"/>, then changed by <paramref name="configure"/>.</summary>
    public static ConfigurationOptions From(ValkeyConfiguration valkey, Action<ConfigurationOptions>? configure = null)
    {
        var options = new ConfigurationOptions
        {
            User = valkey.User,
            Password = valkey.Password,
            Ssl = valkey.Ssl,
            DefaultDatabase = valkey.Database,
            ConnectTimeout = valkey.ConnectTimeout,
            SyncTimeout = valkey.SyncTimeout,
            // Keeps retrying in the background rather than failing the service's start.
            AbortOnConnectFail = false
        };
        options.EndPoints.Add(valkey.Host, valkey.Port);
        configure?.Invoke(options);
        return options;
    }
}

public static class ValkeyServiceExtensions
{
    /// <summary>
    /// Registers the connection to the Valkey <paramref name="valkey"/> describes and
    /// <see cref="IValkeyService"/> over it.
    /// </summary>
    public static IServiceCollection AddValkeyService(this IServiceCollection services, ValkeyConfiguration valkey,
        Action<ConfigurationOptions>? configure = null)
    {
        services.AddSingleton(valkey);
        services.AddSingleton<IConnectionMultiplexer>(_ => ConnectionMultiplexer.Connect(ValkeyConnectionOptions.From(valkey, configure)));
        return services.AddSingleton<IValkeyService, ValkeyService>();
    }
}
