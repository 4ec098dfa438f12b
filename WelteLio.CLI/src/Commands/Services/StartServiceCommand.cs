/*
 * Starts one named service, or every listed service when the all option is set; the option takes
 * precedence over a name. In bulk mode each service from the list is started in turn. Failures are
 * counted and logged without stopping the loop, and any nonzero count ends the command with one
 * SystemErrorException. In single mode, an exception from the start call is not caught here.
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

public class StartServiceCommand : BaseCommand
{
    private readonly AllOption _allOption;

    public StartServiceCommand() : base("service", "Start a service")
    {
        _allOption = new AllOption
        {
            Description = "Start all services"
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
            LogMessage.AsInfo("Starting all services...");
            var services = await serviceService.GetServicesAsync();
            // No services is treated as a warning, not an error, and nothing is started.
            if (services.Count == 0)
            {
                LogMessage.AsWarning("No services found to start.");
                return;
            }
            var failed = 0;
            foreach (var service in services)
            {
                try
                {
                    LogMessage.AsInfo("Starting service '" + service.Name + "'...");
                    await serviceService.StartServiceAsync(service.Name);
                    LogMessage.AsSuccess("Service '" + service.Name + "' started successfully.");
                }
                catch (global::System.Exception ex)
                {
                    failed++;
                    LogMessage.AsError("Failed to start service '" + service.Name + "': " + ex.Message);
                }
            }
            if (failed > 0)
            {
                // This is raised only once every service has been attempted. For example, two
                // failures out of five give "2 of 5 services could not be started."
                throw new SystemErrorException($"{failed} of {services.Count} services could not be started.");
            }
            LogMessage.AsSuccess("All services started.");
        }
        else
        {
            // Missing both --all and a name produces an error message and a normal return, not an
            // exception.
            if (string.IsNullOrEmpty(name))
            {
                LogMessage.AsError("Service name is required. Use --all to start all services.");
                return;
            }
            LogMessage.AsInfo("Starting service '" + name + "'...");
            await serviceService.StartServiceAsync(name);
            LogMessage.AsSuccess("Service '" + name + "' started successfully.");
        }
    }
}
