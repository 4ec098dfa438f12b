/*
 * Registers the "service" subcommand of the inherited resource-configure command; Configure reads
 * the service argument's name and reports it through the info log.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
 
namespace WelteLio.CLI.Commands.Services;
 
public class ConfigureServiceCommand : ResourceConfigureCommand<ServiceArgument>
{
    public ConfigureServiceCommand() : base("service", "Configure a service")
    {
    }
 
    protected override void Configure()
    {
        // Only logs the name; nothing is changed yet.
        string name = GetName<ServiceArgument>();
        LogMessage.AsInfo($"Configuring service '{name}'...");
    }
}
