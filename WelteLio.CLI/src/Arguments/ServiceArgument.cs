using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// Service name argument for service commands.
/// </summary>
public class ServiceArgument : Argument<string>
{
    /// <summary>
    /// The service name is required and isn't validated here.
    /// </summary>
    public ServiceArgument() : base("service")
    {
        Description = "service name";
    }
}
