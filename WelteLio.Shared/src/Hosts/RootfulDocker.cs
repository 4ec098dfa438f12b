namespace WelteLio.Shared.Hosts;

/// <summary>
/// The rootful Docker daemon on a machine: its published ports bypass the firewall's input table (Docker writes its own
/// rules ahead of it), so a rootful daemon's mere presence on a host that runs Bellemex workloads - which are rootless
/// Docker containers - is a finding.
/// </summary>
/// <remarks>
/// Pure decision layer: the service queries the systemd units, and what is decided here says what to do about one.
/// </remarks>
public static class RootfulDocker
{
    /// <summary>The units asked about, in one systemctl call.</summary>
    public const string Units = "docker.service docker.socket";

    /// <summary>The daemon units, for listing them out: the socket goes first (stopping the service first loses an activation race).</summary>
    public static readonly IReadOnlyList<string> PackageUnits = ["docker.socket", "docker.service", "containerd.service"];

    /// <summary>The finding about a running rootful daemon.</summary>
    public const string Finding =
        "rootful Docker is running: its published ports pass the firewall by, and WelteLio hosts run rootless Docker only " +
        "(systemctl disable --now docker.service docker.socket)";

    /// <summary>Whether <c>is-active</c> output (one state per queried unit) says any of them is in an active state.</summary>
    public static bool IsRunning(string isActiveOutput) =>
        isActiveOutput.Split('\n').Any(line => line.Trim() is "active" or "activating" or "reloading");
}
