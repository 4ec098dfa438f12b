using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// The role a token was minted under, as its roles are named to Sentinel - `&lt;category&gt;:&lt;role&gt;`,
/// e.g. `service:mcp` or `user:admin`.
/// </summary>
public class TokenRoleOption : Option<string?>
{
    public TokenRoleOption()
        : base("--role")
    {
        Description = "Only tokens of this role, as '<category>:<role>', e.g. 'service:mcp' or 'user:admin'";
    }
}
