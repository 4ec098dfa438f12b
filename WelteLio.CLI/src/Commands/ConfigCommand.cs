/*
 * Builds the `config` command with its show and set subcommands; this class adds no options or
 * handler itself.
 */
using System.CommandLine;
using WelteLio.CLI.Commands.Config;

namespace WelteLio.CLI.Commands;

public class ConfigCommand : BaseCommand
{
    public ConfigCommand()
        : base("config", "The CLI's configuration (Identity, Sentinel, Registry)")
    {
        Add(new ConfigShowCommand());
        Add(new ConfigSetCommand());
    }
}
