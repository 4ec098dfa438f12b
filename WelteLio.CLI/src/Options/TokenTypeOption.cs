/*
 * Declares a System.CommandLine string option, --type, whose raw value carries a
 * '<category>:<role>' token filter.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class TokenTypeOption : Option<string>
{
    public TokenTypeOption() : base("--type")
    {
        this.Description = "Filter by token role, as '<category>:<role>', e.g. 'service:mcp' or 'user:admin'";
    }
}
