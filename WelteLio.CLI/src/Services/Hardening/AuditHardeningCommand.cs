using System.Collections.Generic;
using System.IO;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Services.Hardening;

/// <summary>
/// An *intended* file: its path, its configured content, and the mode it is given (0644 unless stated otherwise).
/// </summary>
public sealed record HardeningFile(string Path, string Content,
    UnixFileMode Mode = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.GroupRead | UnixFileMode.OtherRead);

/// <summary>
/// State read from the host at audit time, independent of whatever the CLI *wrote* on an earlier run
/// (plan/Plan-host-maintenance.md): the SSH ports, whether key login is set up, the SSH users, the module ports, and any
/// further open ports.
/// </summary>
public sealed record HostFacts(
    IReadOnlyList<int> SshPorts, bool KeyLoginSetUp, IReadOnlyList<string> SshUsers,
    IReadOnlyList<int> WelteLioPorts, IReadOnlyList<int> ExtraPorts);
