/*
 * Adds the auditor logger to an ILoggingBuilder and hands the same builder back so further logging
 * calls can chain.
 */
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Extensions;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Configuration;

namespace WelteLio.Shared.Logging;

public static class LoggingBuilderExtensions
{
    public static ILoggingBuilder AddAuditorLogging(
        this ILoggingBuilder builder, TalaryonConfiguration conf, string? serviceId = null, string source = "logging")
    {
        builder.Services.AddAuditorService(conf, serviceId, source);
        builder.AddConfiguration();
        // As a singleton ILoggerProvider, one provider instance makes an AuditorLogger for every
        // logging category, all writing to its single queue.
        builder.Services.AddSingleton<ILoggerProvider, AuditorLoggerProvider>();

        return builder;
    }
}
