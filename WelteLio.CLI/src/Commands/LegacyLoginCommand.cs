using WelteLio.CLI.Commands.Login;
using WelteLio.CLI.Options;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Legacy command for storing per-service tokens.
/// Deprecated - use the main 'login' command instead.
/// </summary>
public class LegacyLoginCommand : BaseCommand
{
    /// <summary>
    /// Groups the registry and sentinel subcommands; each writes its own pair of files under the
    /// same folder.
    /// </summary>
    public LegacyLoginCommand() : base("legacy-login", "Store per-service authentication tokens (deprecated - use 'login' instead)")
    {
        Add(new LoginRegistryCommand());
        Add(new LoginSentinelCommand());
    }
}
