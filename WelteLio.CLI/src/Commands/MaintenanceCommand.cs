/*
 * Builds the `maintenance` command from nine subcommands covering init, keys, keyring, orders,
 * signing, show, publish, drafts and status; the class itself only registers them, adding no
 * options or handler.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Maintenance;

namespace WelteLio.CLI.Commands;

public class MaintenanceCommand : BaseCommand
{
    public MaintenanceCommand()
        : base("maintenance", "Signed maintenance policies and orders: the root, the keyring, sign, publish, status")
    {
        Add(new MaintenanceInitCommand());
        Add(new MaintenanceKeyCommand());
        Add(new MaintenanceKeyringCommand());
        Add(new MaintenanceOrderCommand());
        Add(new MaintenanceSignCommand());
        Add(new MaintenanceShowCommand());
        Add(new MaintenancePublishCommand());
        Add(new MaintenanceDraftCommand());
        Add(new MaintenanceStatusCommand());
    }
}
