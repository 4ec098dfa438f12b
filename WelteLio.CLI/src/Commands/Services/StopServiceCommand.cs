/*
 * Stops one named service, or every listed service when the all option is set; the option
 * overrides any name. Bulk mode reads the service list and stops each service in order. It
 * tolerates individual failures by counting them and throws one SystemErrorException summarizing
 * the count after the loop. Single mode does not catch exceptions from the stop call, so they
 * propagate to the caller.
 */
using System.CommandLine;
using System.Threading.Tasks;
using WelteLio.CLI.Commands;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services;

public class StopServiceCommand : BaseCommand
{
    private readonly AllOption _allOption;

    public StopServiceCommand() : base("service", "Stop a service")
    {
        _allOption = new AllOption
        {
            Description = "Stop all services"
        };

        Add(new OptionalServiceArgument());
        Add(_allOption);
    }

    protected override async Task ExecuteAsync()
    {
        var all = GetValue<bool, AllOption>();
        var name = GetValue<string, OptionalServiceArgument>();

        var serviceService = GetRequiredService<IServiceService>();

        if (all)
        {
            LogMessage.AsInfo("Stopping all services...");
            var services = await serviceService.GetServicesAsync();
            // An empty list yields only a warning and an early return.
            if (services.Count == 0)
            {
                LogMessage.AsWarning("No services found to stop.");
                return;
            }
            var failed = 0;
            foreach (var service in services)
            {
                try
                {
                    LogMessage.AsInfo("Stopping service '" + service.Name + "'...");
                    await serviceService.StopServiceAsync(service.Name);
                    LogMessage.AsSuccess("Service '" + service.Name + "' stopped successfully.");
                }
                catch (global::System.Exception ex)
                {
                    failed++;
                    LogMessage.AsError("Failed to stop service '" + service.Name + "': " + ex.Message);
                }
            }
            if (failed > 0)
            {
                // This is thrown after all services were tried. For example, one failure out of
                // four gives "1 of 4 services could not be stopped."
                throw new SystemErrorException($"{failed} of {services.Count} services could not be stopped.");
            }
            LogMessage.AsSuccess("All services stopped.");
        }
        else
        {
            // Neither --all nor a name leads to a logged error and a normal return rather than an
            // exception.
            if (string.IsNullOrEmpty(name))
            {
                LogMessage.AsError("Service name is required. Use --all to stop all services.");
                return;
            }
            LogMessage.AsInfo("Stopping service '" + name + "'...");
            await serviceService.StopServiceAsync(name);
            LogMessage.AsSuccess("Service '" + name + "' stopped successfully.");
        }
    }
}
