/*
 * Builds the service command group: the constructor hands BaseCommand its name and description,
 * then attaches eleven subcommands, six created directly and five from ServiceLifecycleCommand
 * factories.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Services;

namespace WelteLio.CLI.Commands;

/// <summary>
/// <c>service</c> – the services on this host: drop-ins, containers, processes.
/// </summary>
public class ServiceCommand : BaseCommand
{
    public ServiceCommand() : base("service", "The services on this host")
    {
        Add(new ListServicesCommand());
        Add(new ShowServiceCommand());
        Add(new ServiceLogsCommand());
        Add(new CreateServiceCommand());
        Add(new DeleteServiceCommand());
        // Each lifecycle verb is a separate command built by its own static factory on one shared
        // type.
        Add(ServiceLifecycleCommand.Start());
        Add(ServiceLifecycleCommand.Stop());
        Add(ServiceLifecycleCommand.Restart());
        Add(ServiceLifecycleCommand.Enable());
        Add(ServiceLifecycleCommand.Disable());
        Add(new JoinServiceCommand());
    }
}
