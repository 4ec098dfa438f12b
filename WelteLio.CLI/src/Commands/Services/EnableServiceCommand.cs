/*
 * Enables one named service, or every service returned by IServiceService when --all is given;
 * with --all set, any name argument is ignored. The batch path tries each service in turn, logs
 * each failure and carries on, then throws one SystemErrorException with the failure count if any
 * attempt failed. The single-service path lets exceptions from EnableServiceAsync propagate to the
 * caller.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
 
namespace WelteLio.CLI.Commands.Services;
 
public class EnableServiceCommand : BaseCommand
{
    private readonly AllOption _allOption;
 
    public EnableServiceCommand() : base("service", "Enable a service")
    {
        _allOption = new AllOption() { Description = "Enable all services" };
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
            // Enable all services
            LogMessage.AsInfo($"Enabling all services...");
 
            IReadOnlyList<Service> allServices = await serviceService.GetServicesAsync();
 
            // With no services there is nothing to enable, so a warning is logged and the method
            // returns without an exception.
            if (allServices.Count == 0)
            {
                LogMessage.AsWarning($"No services found to enable.");
                return;
            }
 
            int failed = 0;
            foreach (Service service in allServices)
            {
                try
                {
                    LogMessage.AsInfo($"Enabling service '{service.Name}'...");
                    await serviceService.EnableServiceAsync(service.Name);
                    LogMessage.AsSuccess($"Service '{service.Name}' enabled successfully.");
                }
                catch (Exception ex)
                {
                    // Best-effort batch, but not a clean success: the process must not exit 0 when any service failed.
                    failed++;
                    LogMessage.AsError($"Failed to enable service '{service.Name}': {ex.Message}");
                }
            }

            if (failed > 0)
            {
                // For example, 1 failure among 3 services throws "1 of 3 services could not be
                // enabled." and skips the "All services enabled." message.
                throw new SystemErrorException($"{failed} of {allServices.Count} services could not be enabled.");
            }
            LogMessage.AsSuccess($"All services enabled.");
        }
        else
        {
            // Enable specific service
            if (string.IsNullOrEmpty(name))
            {
                // This is reached when --all is absent and the name is null or empty; the method
                // logs and returns rather than throwing.
                LogMessage.AsError($"Service name is required. Use --all to enable all services.");
                return;
            }

            LogMessage.AsInfo($"Enabling service '{name}'...");
            await serviceService.EnableServiceAsync(name);
            LogMessage.AsSuccess($"Service '{name}' enabled successfully.");
        }
    }
}
