using System.CommandLine;

namespace WelteLio.CLI.Options;

/// <summary>
/// The SHA-256 fingerprint of the root of Sentinel's CA. Operator-supplied: `ca init` prints it.
/// </summary>
public class SentinelCaFingerprintOption : Option<string?>
{
    public SentinelCaFingerprintOption()
        : base("--sentinel-ca-fingerprint")
    {
        Description = "SHA-256 fingerprint of the root of Sentinel's CA (`weltelio ca init` prints it): Sentinel is " +
                      "checked against it";
    }
}
