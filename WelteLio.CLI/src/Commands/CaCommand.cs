/*
 * Registers the init, sign and rotate-break-glass subcommands under the `ca` command; this class
 * adds no options or handler itself.
 */
using System.CommandLine;
using WelteLio.CLI.Services;
using WelteLio.CLI.Commands.Ca;

namespace WelteLio.CLI.Commands;

public class CaCommand : BaseCommand
{
    public CaCommand()
        : base("ca", "The root of the environment's CA (on an admin machine)")
    {
        Add(new CaInitCommand());
        Add(new CaSignCommand());
        Add(new CaRotateBreakGlassCommand());
    }
}
