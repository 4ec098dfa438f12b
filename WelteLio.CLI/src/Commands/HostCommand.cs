/*
 * Builds the `host` command with six subcommands for hardening, Docker install, permission fixes,
 * CLI update, a host report and DNS; no handler here.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Host;

namespace WelteLio.CLI.Commands;

public class HostCommand : BaseCommand
{
    public HostCommand()
        : base("host", "This host: hardening, Docker, permissions, the CLI, .internal names")
    {
        Add(new HardenCommand());
        Add(new InstallDockerCommand());
        Add(new FixPermissionsCommand());
        Add(new UpdateCliCommand());
        Add(new HostReportCommand());
        Add(new HostDnsCommand());
    }
}
