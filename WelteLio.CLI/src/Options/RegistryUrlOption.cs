/*
 * Optional --registry-url string holding the Registry server's base URL; it is null when not
 * given.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class RegistryUrlOption : Option<string?>
{
    public RegistryUrlOption()
        : base("--registry-url")
    {
        Description = "Base URL of the WelteLio Registry server, e.g. https://registry.example.com";
    }
}
