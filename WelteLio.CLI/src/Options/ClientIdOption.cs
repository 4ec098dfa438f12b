using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// Optional client ID. When omitted, the Description names weltelio-cli as the default.
/// </summary>
public class ClientIdOption : Option<string?>
{
    public ClientIdOption()
        : base("--client-id")
    {
        Description = "OIDC client ID registered for the CLI on the Identity server (default: weltelio-cli)";
    }
}
