/*
 * Plain data holder: a service's name, module, config path and active and enabled flags.
 */
namespace WelteLio.CLI.Models;

public class Service
{
    public string? Name { get; set; }
    public string? Module { get; set; }
    public string? ConfigPath { get; set; }
    public bool IsActive { get; set; }
    public bool IsEnabled { get; set; }
}
