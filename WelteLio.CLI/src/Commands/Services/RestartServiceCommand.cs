/*
 * Restarts one named service, or every listed service when the all option is set; the option wins
 * over any name given. The bulk path fetches the service list and restarts each service in list
 * order, one after another. It keeps going past failures and turns their count into a single
 * SystemErrorException at the end. The single-service path lets any exception from the restart
 * call propagate unchanged.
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

public class RestartServiceCommand : BaseCommand
{
    private readonly AllOption _allOption;

    public RestartServiceCommand() : base("service", "Restart a service")
    {
        _allOption = new AllOption
        {
            Description = "Restart all services"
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
            LogMessage.AsInfo("Restarting all services...");
            var services = await serviceService.GetServicesAsync();
            // An empty list is only a warning, and the command returns without error.
            if (services.Count == 0)
            {
                LogMessage.AsWarning("No services found to restart.");
                return;
            }
            var failed = 0;
            foreach (var service in services)
            {
                try
                {
                    LogMessage.AsInfo("Restarting service '" + service.Name + "'...");
                    await serviceService.RestartServiceAsync(service.Name);
                    LogMessage.AsSuccess("Service '" + service.Name + "' restarted successfully.");
                }
                catch (global::System.Exception ex)
                {
                    failed++;
                    LogMessage.AsError("Failed to restart service '" + service.Name + "': " + ex.Message);
                }
            }
            if (failed > 0)
            {
                // This is thrown only after all services were tried. For example, one failure out
                // of three gives "1 of 3 services could not be restarted."
                throw new SystemErrorException($"{failed} of {services.Count} services could not be restarted.");
            }
            LogMessage.AsSuccess("All services restarted.");
        }
        else
        {
            // Without --all and without a name, the command logs an error and returns instead of
            // throwing.
            if (string.IsNullOrEmpty(name))
            {
                LogMessage.AsError("Service name is required. Use --all to restart all services.");
                return;
            }
            LogMessage.AsInfo("Restarting service '" + name + "'...");
            await serviceService.RestartServiceAsync(name);
            LogMessage.AsSuccess("Service '" + name + "' restarted successfully.");
        }
    }
}
