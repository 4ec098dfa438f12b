/*
 * Disables one named service or, with --all, every service that IServiceService lists, and logs
 * progress for each. When --all is set, any name argument is ignored. In batch mode a failure on
 * one service is logged and the loop moves on, and one SystemErrorException is raised at the end
 * if any service failed. In single mode, errors from DisableServiceAsync are not caught here.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
 
namespace WelteLio.CLI.Commands.Services;
 
public class DisableServiceCommand : BaseCommand
{
    private readonly AllOption _allOption;
 
    public DisableServiceCommand() : base("service", "Disable a service")
    {
        _allOption = new AllOption() { Description = "Disable all services" };
        Add(new OptionalServiceArgument());
        Add(_allOption);
    }
 
    protected override async Task ExecuteAsync()
    {
        bool all = GetValue<bool, AllOption>();
        string? name = GetValue<string, OptionalServiceArgument>();
 
        IServiceService serviceService = GetRequiredService<IServiceService>();
 
        if (all)
        {
            // Disable all services
            LogMessage.AsInfo($"Disabling all services...");
 
            IReadOnlyList<Service> allServices = await serviceService.GetServicesAsync();
 
            // An empty list only logs a warning and returns; nothing is thrown.
            if (allServices.Count == 0)
            {
                LogMessage.AsWarning($"No services found to disable.");
                return;
            }
 
            int failed = 0;
            foreach (Service service in allServices)
            {
                try
                {
                    LogMessage.AsInfo($"Disabling service '{service.Name}'...");
                    await serviceService.DisableServiceAsync(service.Name);
                    LogMessage.AsSuccess($"Service '{service.Name}' disabled successfully.");
                }
                catch (Exception ex)
                {
                    // Best-effort batch, but not a clean success: the process must not exit 0 when any service failed.
                    failed++;
                    LogMessage.AsError($"Failed to disable service '{service.Name}': {ex.Message}");
                }
            }

            if (failed > 0)
            {
                // This is raised only after every service has been tried. For example, 2 failures
                // out of 5 give "2 of 5 services could not be disabled.", and the final success
                // line is not logged.
                throw new SystemErrorException($"{failed} of {allServices.Count} services could not be disabled.");
            }
            LogMessage.AsSuccess($"All services disabled.");
        }
        else
        {
            // Disable specific service
            if (string.IsNullOrEmpty(name))
            {
                // A missing or empty name logs this error and returns without throwing.
                LogMessage.AsError($"Service name is required. Use --all to disable all services.");
                return;
            }

            LogMessage.AsInfo($"Disabling service '{name}'...");
            await serviceService.DisableServiceAsync(name);
            LogMessage.AsSuccess($"Service '{name}' disabled successfully.");
        }
    }
}
