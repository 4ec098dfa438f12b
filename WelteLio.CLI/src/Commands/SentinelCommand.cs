/*
 * Builds the sentinel command group: the constructor hands BaseCommand its name and description,
 * then attaches six subcommands.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Sentinel;
using WelteLio.CLI.Commands.Tokens;

namespace WelteLio.CLI.Commands;

/// <summary>
/// <c>sentinel</c> – presence on the grid, registered services, tokens.
/// </summary>
public class SentinelCommand : BaseCommand
{
    public SentinelCommand() : base("sentinel", "Sentinel: set it up, its registered services and its tokens")
    {
        Add(new SentinelInitCommand());
        Add(new SentinelActivateCommand());
        Add(new SentinelServicesCommand());
        Add(new SentinelHostsCommand());
        Add(new SentinelRevokeCommand());
        // The token group comes from the Tokens namespace, yet is nested under sentinel here.
        Add(new TokenCommand());
    }
}
