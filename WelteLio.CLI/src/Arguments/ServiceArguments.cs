/*
 * Declares the positional command-line arguments for resource commands. Four of them hold a
 * required string under a fixed name with a description, and one holds an optional service name.
 */
using WelteLio.CLI.Models;
using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Argument types for resource commands
/// </summary>
public class NodeArgument : Argument<string>
{
    public NodeArgument() : base("node")
    {
        Description = "node name or identifier";
    }
}

public class GatewayArgument : Argument<string>
{
    public GatewayArgument() : base("gateway")
    {
        Description = "gateway name or identifier";
    }
}

public class AppProxyArgument : Argument<string>
{
    public AppProxyArgument() : base("approxy")
    {
        Description = "application proxy name or identifier";
    }
}

public class OmniSourceArgument : Argument<string>
{
    public OmniSourceArgument() : base("omnisource")
    {
        Description = "omnisource name or identifier";
    }
}

public class OptionalServiceArgument : Argument<string?>
{
    public OptionalServiceArgument() : base("service")
    {
        Description = "service name";
        // ZeroOrOne lets the service be left out of the command line, in which case the parsed
        // value is null, which is why the argument is typed string?.
        Arity = ArgumentArity.ZeroOrOne;
    }
}
