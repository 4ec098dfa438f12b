using WelteLio.CLI.Models;
using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// #134: The token type argument is a '<category>:<role>' pair. Not every
/// role is valid for every category - that's a Sentinel policy Core doesn't
/// carry, so the CLI accepts any role and lets inherited-from checks fail
/// the request server-side if the current token can't mint it.
/// </summary>
public class TokenTypeArgument : Argument<string>
{
    public TokenTypeArgument() : base("type")
    {
        // The text is accepted as given: neither the '<category>:<role>' shape nor the role is
        // checked here.
        Description = "Token role as '<category>:<role>', e.g. 'user:admin', 'user:user', 'service:mcp'. The role itself isn't validated locally - Sentinel rejects it if it doesn't exist or your own token can't mint it.";
    }
}
