using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Argument carrying a token role, written as category:role - the format Sentinel
/// accepts in its creation API too, so the CLI doesn't get its own mapping to drift.
/// </summary>
public class TokenRoleArgument : Argument<string>
{
    /// <summary>
    /// The role string is passed to Sentinel unchanged, so the format checks there are the ones
    /// that count.
    /// </summary>
    public TokenRoleArgument() : base("role")
    {
        Description = "Token role as '<category>:<role>', e.g. 'user:admin', 'user:user', 'service:mcp'. " +
                      "The role itself isn't validated locally - Sentinel rejects it if it doesn't exist or your own token can't mint it.";
    }
}
