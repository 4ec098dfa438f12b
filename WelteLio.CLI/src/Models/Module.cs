/*
 * Plain data about a module: its name, version and whether it is installed.
 */
namespace WelteLio.CLI.Models;

public class Module
{
    public string? Name { get; set; }
    public string? Version { get; set; }
    public bool IsInstalled { get; set; }
}
