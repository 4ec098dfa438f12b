/*
 * Integer --lines option, also -n, for how many recent log lines to show; 50 when omitted.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class LinesOption : Option<int>
{
    public LinesOption()
        : base("--lines", ["-n"])
    {
        Description = "Number of most-recent log lines to show";
        DefaultValueFactory = _ => 50;
    }
}
