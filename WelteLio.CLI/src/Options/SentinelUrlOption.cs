/*
 * Optional --sentinel-url string holding the Sentinel server's base URL; it is null when not
 * given.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class SentinelUrlOption : Option<string?>
{
    public SentinelUrlOption()
        : base("--sentinel-url")
    {
        Description = "Base URL of the WelteLio Sentinel server, e.g. https://sentinel.example.com";
    }
}
