using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// Delete a service from this host. Its configuration file and its data stay;
/// removing the unit and the sandbox is what reverses <see cref="CreateServiceCommand"/>.
/// </summary>
public class DeleteServiceCommand : ResourceDeleteCommand<Service, ServiceArgument>
{
    public DeleteServiceCommand() : base("delete", "Delete a service from this host")
    {
    }

    /// <summary>
    /// Deletion needs only the name: the record is built from the argument, not looked up, so a
    /// name that does not exist reaches DeleteServiceAsync as it stands.
    /// </summary>
    protected override Service LoadResource()
    {
        var name = GetName<ServiceArgument>();
        return new Service { Name = name };
    }

    /// <summary>
    /// The prompt names what stays so the operator knows the configuration and data survive the
    /// delete.
    /// </summary>
    protected override string ConfirmationOf(Service resource)
        => $"Delete the service '{resource.Name}' (its unit and its sandbox; its configuration and data stay)?";

    protected override async Task DeleteResourceInstanceAsync(Service resource)
    {
        var serviceService = GetRequiredService<IServiceService>();

        LogMessage.AsInfo($"Deleting service '{resource.Name}'...");
        await serviceService.DeleteServiceAsync(resource.Name);
    }

    protected override void OnResourceDeleted(Service resource)
    {
        LogMessage.AsSuccess($"Service '{resource.Name}' deleted successfully.");
    }
}
