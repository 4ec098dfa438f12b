/*
 * Boolean --follow flag, also -f, asking for new log entries to stream continuously.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class FollowOption : Option<bool>
{
    public FollowOption()
        : base("--follow", ["-f"])
    {
        Description = "Continuously stream new log entries as they arrive";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
