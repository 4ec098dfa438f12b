/*
 * Groups the Valkey subcommands under 'valkey'; status is its only one.
 */
using WelteLio.CLI.Commands.Valkey;

namespace WelteLio.CLI.Commands;

public class ValkeyCommand : BaseCommand
{
    public ValkeyCommand()
        : base("valkey", "The shared Valkey on this host: its status and users")
    {
        Add(new ValkeyStatusCommand());
    }
}
