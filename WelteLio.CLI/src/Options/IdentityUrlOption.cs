/*
 * Optional --identity-url string holding the Identity server's base URL; it is null when not
 * given.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class IdentityUrlOption : Option<string?>
{
    public IdentityUrlOption()
        : base("--identity-url")
    {
        Description = "Base URL of the WelteLio Identity server, e.g. https://identity.example.com";
    }
}
