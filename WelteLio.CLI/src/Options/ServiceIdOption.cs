/*
 * Optional --service-id string, described as needed for service and access tokens.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class ServiceIdOption : Option<string?>
{
    public ServiceIdOption()
        : base("--service-id")
    {
        Description = "Service ID (required for service and access tokens)";
    }
}
