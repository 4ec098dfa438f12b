/*
 * Boolean --allow-net-bind flag that asks for CAP_NET_BIND_SERVICE so a service may bind ports
 * below 1024.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class NetBindOption : Option<bool>
{
    public NetBindOption()
        : base("--allow-net-bind")
    {
        Description = "Allow service to bind to privileged ports (<1024) using CAP_NET_BIND_SERVICE capability";
        Arity = ArgumentArity.ZeroOrOne;
    }
}
