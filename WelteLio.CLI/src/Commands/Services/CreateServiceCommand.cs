/*
 * Runs the host's "create" verb for services. It reads the name, module, configuration path and
 * the privileged and network-binding flags. It then asks IServiceService for the services already
 * installed and passes their (name, module) pairs to RunnerPlacement.Refusal. A non-null refusal
 * stops the creation unless --force is given, in which case it is only logged as a warning.
 * OnResourceCreated is the hook that reports success once a Service comes back.
 */
using System.CommandLine;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Hosts;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// Create a service on this host
/// </summary>
public class CreateServiceCommand : ResourceCreateCommand<Service, ServiceArgument>
{
    private readonly ModuleOption _moduleOption;
    private readonly ConfigOption _configOption;
    private readonly PrivilegedOption _privilegedOption;
    private readonly NetBindOption _netBindOption;
    private readonly Option<bool> _force;

    public CreateServiceCommand() : base("create", "Create a service on this host")
    {
        _force = new Option<bool>("--force")
        {
            Description = "Create it even beside a Runner, or a Runner beside the ecosystem's " +
                "services - for a test host only"
        };

        _moduleOption      = new ModuleOption();
        _configOption      = new ConfigOption();
        _privilegedOption  = new PrivilegedOption();
        _netBindOption     = new NetBindOption();

        // An option reaches the parser only once it is added to the command, so each option read
        // in CreateResourceInstanceAsync is added here.
        Add(_moduleOption);
        Add(_configOption);
        Add(_privilegedOption);
        Add(_netBindOption);
        Add(_force);
    }

    protected override async Task<Service> CreateResourceInstanceAsync()
    {
        var name = GetName<ServiceArgument>();
        var module = GetValue<string, ModuleOption>();
        var configPath = GetValue<string, ConfigOption>();
        var privileged = GetValue<bool, PrivilegedOption>();
        var allowNetBind = GetValue<bool, NetBindOption>();

        var serviceService = GetRequiredService<IServiceService>();

        // A Runner is kept apart from the ecosystem's services on one machine;
        // --force overrides the refusal, for a test host.
        var existing = (await serviceService.GetServicesAsync()).Select(s => (s.Name ?? "", s.Module)).ToList();
        // Services with no name are passed as "" so every pair has a string. A null result means
        // the module may be placed beside the existing services; otherwise it is the message shown
        // to the user.
        var refusal = RunnerPlacement.Refusal(module, existing);

        if (refusal != null)
        {
            // Without --force the refusal becomes a UserErrorException and CreateServiceAsync is
            // never called; with it, creation goes on after a warning.
            if (!ParseResult.GetValue(_force))
            {
                throw new UserErrorException(refusal + " (--force overrides it, for a test host)");
            }

            LogMessage.AsWarning(refusal + " Created anyway (--force).");
        }

        LogMessage.AsInfo($"Creating service '{name}' with module '{module}'...");
        return await serviceService.CreateServiceAsync(name, module, configPath, privileged, allowNetBind);
    }

    protected override void OnResourceCreated(Service resource)
    {
        LogMessage.AsSuccess($"Service '{resource.Name}' created successfully.");
    }
}
