/*
 * --output option, also -o, that picks text or json; text by default, and any other value is
 * rejected.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class OutputOption : Option<string>
{
    public OutputOption()
        : base("--output", ["-o"])
    {
        Description = "text, or json: only the data, as JSON";
        DefaultValueFactory = _ => "text";
        AcceptOnlyFromAmong("text", "json");
    }
}
