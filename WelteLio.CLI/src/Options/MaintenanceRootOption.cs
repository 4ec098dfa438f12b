using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// The SHA-256 fingerprint of the maintenance root. Operator-supplied - `maintenance init` prints it.
/// </summary>
public class MaintenanceRootOption : Option<string?>
{
    public MaintenanceRootOption()
        : base("--maintenance-root")
    {
        Description = "SHA-256 fingerprint of the maintenance root (`weltelio maintenance init` prints it): Wardens " +
                      "enrolled from here pin it";
    }
}
