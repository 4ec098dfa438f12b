/*
 * Required --url option giving the base URL saved alongside a token.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class UrlOption : Option<string>
{
    public UrlOption() : base("--url")
    {
        Description = "Base URL";
        Required = true;
    }
}
