/*
 * Required --token option carrying the access token that login subcommands store.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class TokenOption : Option<string>
{
    public TokenOption() : base("--token")
    {
        Description = "Access token";
        Required = true;
    }
}
