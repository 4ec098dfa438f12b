/*
 * Creates a service from a name argument plus module, config, privileged and network-binding
 * options. All five values go to the service layer, and the created Service is returned. The
 * options are built and added in the constructor, and their values are read later through GetValue
 * by option type. OnResourceCreated reports success using the name on the returned Service, not
 * the typed argument.
 */
using System.Threading.Tasks;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Services
{
    public class NewServiceCommand : ResourceCreateCommand<Service, ServiceArgument>
    {
        private readonly ModuleOption _moduleOption;
        private readonly ConfigOption _configOption;
        private readonly PrivilegedOption _privilegedOption;
        private readonly NetBindOption _netBindOption;

        public NewServiceCommand() : base("service", "Create a new service")
        {
            _moduleOption = new ModuleOption();
            _configOption = new ConfigOption();
            _privilegedOption = new PrivilegedOption();
            _netBindOption = new NetBindOption();
            Add(_moduleOption);
            Add(_configOption);
            Add(_privilegedOption);
            Add(_netBindOption);
        }

        protected override async Task<Service> CreateResourceInstanceAsync()
        {
            var serviceName = GetName<ServiceArgument>();
            var module = GetValue<string, ModuleOption>();
            var config = GetValue<string, ConfigOption>();
            var privileged = GetValue<bool, PrivilegedOption>();
            var netBind = GetValue<bool, NetBindOption>();

            var serviceService = GetRequiredService<IServiceService>();
            // The progress line is logged before the call, so it appears even when creation
            // throws.
            LogMessage.AsInfo($"Creating service '{serviceName}' with module '{module}'...");
            return await serviceService.CreateServiceAsync(serviceName!, module, config, privileged, netBind);
        }

        protected override void OnResourceCreated(Service resource)
        {
            LogMessage.AsSuccess("Service '" + resource.Name + "' created successfully.");
        }
    }
}
