/*
 * Optional --config string naming a configuration file; it is null when not given.
 */
using System.CommandLine;

namespace WelteLio.CLI.Options;

public class ConfigOption : Option<string?>
{
    public ConfigOption()
        : base("--config")
    {
        Description = "Path to configuration file (default: /etc/weltelio/<service-name>.yaml)";
    }
}
