/*
 * Checks the Sentinel settings during the build phase, then registers the Sentinel registration
 * service and the Sentinel client; the run and exit phases do nothing. Registration happens only
 * after the URL and token are present and the storage path passes the service layout check.
 */
using Microsoft.AspNetCore.Builder;

using Bellemex.Toolbox.Tasks;

using WelteLio.Shared.Configuration;
using WelteLio.Shared.Extensions;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Tasks
{
    /// <summary>
    /// Registers the Sentinel registration service and the Sentinel client.
    /// </summary>
    public class SentinelTasks : ISchedulerTask, ISchedulerBuildTask, ISchedulerRunTask, ISchedulerExitTask
    {
        public async Task BuildAsync(ITaskScheduler scheduler, WebApplicationBuilder builder)
        {
            var sentinelConf = scheduler.Configuration.Get<SentinelConfiguration>();
            var globConf = scheduler.Configuration.Get<GlobalConfiguration>();

            // Whitespace-only values count as missing, so a blank sentinel:url or sentinel:token
            // fails the build here and no Sentinel services are registered.
            if (string.IsNullOrWhiteSpace(sentinelConf.Url) || string.IsNullOrWhiteSpace(sentinelConf.Token))
            {
                throw new Exception("Sentinel URL and token are required (sentinel:url, sentinel:token).");
            }

            // Require the service storage layout before registering.
            StorageLayout.RequireForService(globConf.StoragePath, "certs", "services");

            // The registration service is rooted at the same storage path that the layout check
            // above just required.
            builder.Services.AddSentinelRegistration(globConf.StoragePath);
            builder.Services.AddSentinelClient(opt =>
            {
                opt.Url = sentinelConf.Url;
                opt.Token = sentinelConf.Token;
            });
        }

        public async Task RunAsync(ITaskScheduler scheduler, WebApplication app)
        {
        }

        public async Task ExitAsync(ITaskScheduler scheduler)
        {
        }
    }
}
