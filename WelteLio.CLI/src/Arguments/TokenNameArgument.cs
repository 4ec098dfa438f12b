using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Argument carrying a token's preview - the 8-character prefix shown by
/// `sentinel token list` - or its value.
/// </summary>
public class TokenNameArgument : Argument<string>
{
    /// <summary>
    /// Preview and full value share one argument; telling them apart is left to the command.
    /// </summary>
    public TokenNameArgument() : base("token")
    {
        Description = "The token's preview (its first 8 characters, as `sentinel token list` shows them) or its value";
    }
}
