/*
 * Installs rootless Docker for the weltelio user as one ordered run. Checks come first (Linux,
 * apt-get, root, the user exists). Then come Docker's apt repository, built from /etc/os-release
 * and dpkg's architecture, the packages, the disabled rootful units, subordinate ID ranges, the
 * moved home, and a runtime dir with lingering and a started user manager. Last, the setup tool
 * runs as the user, the network drop-in is written, the user's docker unit is reloaded, enabled
 * and restarted, and `docker info` verifies it. Each external step goes through
 * RunStreamingOrThrowAsync, so the first non-zero exit stops the run.
 */
using WelteLio.CLI.Exceptions;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Host;

/// <summary>
/// <c>weltelio host install-docker</c> - installs and configures rootless
/// Docker (docker-ce-rootless-extras) for the system-wide <c>weltelio</c>
/// service user, including the systemd --user session, XDG_RUNTIME_DIR and
/// lingering. Intended for productive bridge hosts; run as root. Incomplete
/// results are not reported as success.
/// </summary>
public class InstallDockerCommand : BaseCommand
{
    /// <summary>
    /// Also the owner given in every chown, and the account each `su` step runs as.
    /// </summary>
    private const string WeltelioUser = "weltelio";
    /// <summary>
    /// Passed as HOME to every `su` step, so rootless Docker's per-user paths land under this
    /// directory.
    /// </summary>
    private const string WeltelioHome = "/var/lib/weltelio/home";
    /// <summary>
    /// Handed to every streamed process so apt and dpkg never stop to ask a question.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> DebianFrontendEnv =
        new Dictionary<string, string> { ["DEBIAN_FRONTEND"] = "noninteractive" };
    /// <summary>
    /// Use-Pty=0 keeps dpkg from drawing its terminal progress output into the streamed log.
    /// </summary>
    private const string AptNonInteractiveArgs = "-o Dpkg::Use-Pty=0";

    /// <summary>
    /// The bridge talks to Valkey by hostname: on the host
    /// network a container can't, and the loopback then couldn't be closed off from a host port route.
    /// </summary>
    public const string NetworkDropIn = WeltelioHome + "/.config/systemd/user/docker.service.d/10-weltelio-network.conf";
    /// <summary>
    /// A systemd drop-in for the user's docker.service: the three environment lines pick
    /// slirp4netns networking, the builtin port driver and no host loopback, the last being what
    /// the summary above relies on.
    /// </summary>
    public const string NetworkDropInContent =
        "# Written by weltelio host install-docker (plan/Plan-gateway-hardening.md, decision 1)\n" +
        "[Service]\n" +
        "Environment=DOCKERD_ROOTLESS_ROOTLESSKIT_NET=slirp4netns\n" +
        "Environment=DOCKERD_ROOTLESS_ROOTLESSKIT_PORT_DRIVER=builtin\n" +
        "Environment=DOCKERD_ROOTLESS_ROOTLESSKIT_DISABLE_HOST_LOOPBACK=true\n";

    public InstallDockerCommand() : base("install-docker", "Install rootless Docker for the weltelio service user")
    {
    }

    protected override async Task ExecuteAsync()
    {
        if (!OperatingSystem.IsLinux())
        {
            throw new UserErrorException("install-docker only supports Linux hosts.");
        }

        if (!File.Exists("/usr/bin/apt-get"))
        {
            throw new UserErrorException("apt-get was not found - install-docker only supports Debian/Ubuntu hosts.");
        }

        if (!Environment.IsPrivilegedProcess)
        {
            throw new UserErrorException("install-docker must be run as root (it installs system packages and configures a systemd --user session).");
        }

        // `id` exits non-zero for an unknown user; the check comes before any package or file is
        // changed.
        var userCheck = await ProcessRunner.RunAsync("id", WeltelioUser);
        if (userCheck.ExitCode != 0)
        {
            throw new UserErrorException($"User '{WeltelioUser}' does not exist on this host - install a module that creates it first.");
        }

        // Derive distro and codename from the host's os-release (no guess fallback for codename).
        var distro = await ReadOsReleaseFieldAsync("ID") ?? "debian";
        // Unlike ID, which falls back to "debian", a missing codename stops the run before the
        // repository line could be built wrongly.
        var codename = await ReadOsReleaseFieldAsync("VERSION_CODENAME")
            ?? throw new SystemErrorException("Could not determine this host's Debian/Ubuntu codename from /etc/os-release.");

        // E.g. "amd64"; it goes into the apt line's arch= field, so only packages for this
        // architecture come from Docker's repository.
        var arch = (await ProcessRunner.RunAsync("dpkg", "--print-architecture")).StandardOutput.Trim();

        // --- Docker's official apt repository ---
        LogMessage.AsInfo("Adding Docker's official apt repository...");
        // This first update refreshes the existing lists so the prerequisites, curl among them,
        // can be installed.
        await RunStreamingOrThrowAsync("apt-get", $"{AptNonInteractiveArgs} update -qq", "apt-get update");
        await RunStreamingOrThrowAsync("apt-get", $"{AptNonInteractiveArgs} install -y -qq ca-certificates curl gnupg", "installing prerequisites");
        await RunStreamingOrThrowAsync("install", "-m 0755 -d /etc/apt/keyrings", "creating /etc/apt/keyrings");
        await RunStreamingOrThrowAsync(
            "curl",
            $"-fsSL https://download.docker.com/linux/{distro}/gpg -o /etc/apt/keyrings/docker.asc",
            "downloading Docker's GPG key");
        // The key must be world-readable so apt can check the repository's signatures with it.
        await RunStreamingOrThrowAsync("chmod", "a+r /etc/apt/keyrings/docker.asc", "chmod docker.asc");
        // With arch amd64, distro debian and codename bookworm this names Docker's debian
        // repository for bookworm, stable channel, signed by the key just fetched.
        var aptLine = $"deb [arch={arch} signed-by=/etc/apt/keyrings/docker.asc] https://download.docker.com/linux/{distro} {codename} stable";
        // Written whole each time, so a repeated run replaces the line instead of adding a second
        // one.
        await File.WriteAllTextAsync("/etc/apt/sources.list.d/docker.list", aptLine + "\n");

        // --- Rootless Docker packages ---
        LogMessage.AsInfo("Installing Docker (rootless) packages...");
        // A second update is needed so apt sees the repository added just above.
        await RunStreamingOrThrowAsync("apt-get", $"{AptNonInteractiveArgs} update -qq", "apt-get update");
        await RunStreamingOrThrowAsync(
            "apt-get",
            $"{AptNonInteractiveArgs} install -y -qq uidmap dbus-user-session slirp4netns docker-ce docker-ce-cli containerd.io docker-buildx-plugin docker-compose-plugin docker-ce-rootless-extras",
            "apt-get install");
        LogMessage.AsSuccess("Docker packages installed.");

        // Runs after the install because docker-ce brings the rootful units along with it.
        await DisableRootfulDockerAsync();

        await EnsureSubordinateIdsAsync();
        await EnsureHomeDirectoryAsync();
        LogMessage.AsInfo("Running rootless setup as weltelio...");
        // The numeric uid names the runtime dir, e.g. uid 998 gives /run/user/998.
        var uidResult = await ProcessRunner.RunAsync("id", "-u weltelio");
        var uid = uidResult.StandardOutput.Trim();
        var runtimeDir = "/run/user/" + uid;
        // Created as root, then handed to the user, because the setup tool and the user's systemd
        // need it as XDG_RUNTIME_DIR.
        Directory.CreateDirectory(runtimeDir);
        await RunStreamingOrThrowAsync("chown", $"{WeltelioUser}:{WeltelioUser} {runtimeDir}", "preparing XDG_RUNTIME_DIR");

        LogMessage.AsInfo("Enabling lingering so the daemon survives without an interactive login...");
        // Lingering keeps the user's systemd instance, and with it the daemon, running without a
        // login session.
        await RunStreamingOrThrowAsync("loginctl", "enable-linger weltelio", "loginctl enable-linger");

        // The user manager must run before the setup tool and the `systemctl --user` steps below,
        // which talk to it.
        await RunStreamingOrThrowAsync("systemctl", "start user@" + uid + ".service", "starting the user systemd instance");

        // Passed inline in each `su -c` command, because `su -` starts a login shell with a fresh
        // environment.
        var setupEnv = "HOME=" + WeltelioHome + " XDG_RUNTIME_DIR=" + runtimeDir;
        await RunStreamingOrThrowAsync(
            "su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} dockerd-rootless-setuptool.sh install\"",
            "dockerd-rootless-setuptool.sh install");

        // Written after the setup tool and before daemon-reload and restart, so the restarted
        // daemon starts with these network settings.
        await WriteNetworkDropInAsync();

        await RunStreamingOrThrowAsync(
            "su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} systemctl --user daemon-reload\"",
            "systemctl --user daemon-reload");
        await RunStreamingOrThrowAsync(
            "su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} systemctl --user enable docker\"",
            "systemctl --user enable docker");
        await RunStreamingOrThrowAsync(
            "su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} systemctl --user restart docker\"",
            "systemctl --user restart docker");

        LogMessage.AsInfo("Verifying...");
        // Run directly instead of through RunStreamingOrThrowAsync so a failure gets a message
        // that points at rootless Docker as a whole.
        var verify = await ProcessRunner.RunStreamingAsync(
            "su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} docker info\"",
            line => Console.WriteLine(line),
            line => Console.Error.WriteLine(line),
            DebianFrontendEnv);
        if (verify != 0)
        {
            throw new SystemErrorException("'docker info' failed as the weltelio user - rootless Docker is not working. See the output above for details.");
        }

        LogMessage.AsSuccess("Rootless Docker is installed and running for the weltelio user.");
    }

    private async Task WriteNetworkDropInAsync()
    {
        // Directories are created as root; the chowns below hand them to the user.
        Directory.CreateDirectory(Path.GetDirectoryName(NetworkDropIn)!);
        await File.WriteAllTextAsync(NetworkDropIn, NetworkDropInContent);
        // .config itself is chowned alone, only its systemd subtree recursively, so other files
        // under .config keep their owners.
        await RunStreamingOrThrowAsync("chown", $"{WeltelioUser}:{WeltelioUser} {WeltelioHome}/.config", "chown the user's .config");
        await RunStreamingOrThrowAsync(
            "chown",
            $"-R {WeltelioUser}:{WeltelioUser} {WeltelioHome}/.config/systemd",
            "chown the docker.service drop-in");
        LogMessage.AsInfo("Rootless Docker's network: slirp4netns, without the host's loopback");
    }

    /// <summary>
    /// Disables and stops the rootful docker.socket / docker.service from docker-ce, which claims
    /// /var/run/docker.sock for root's docker group.
    /// </summary>
    private static async Task DisableRootfulDockerAsync()
    {
        // A unit that can't be disabled only gives a warning with the first line of its error; the
        // loop goes on to the next unit.
        foreach (var unit in Shared.Hosts.RootfulDocker.PackageUnits)
        {
            var result = await ProcessRunner.RunAsync("systemctl", $"disable --now {unit}");
            if (result.Success)
            {
                LogMessage.AsInfo($"  {unit} (as root): disabled and stopped");
            }
            else
            {
                LogMessage.AsWarning($"  systemctl disable --now {unit}: {result.StandardError.Trim().Split('\n')[0]}");
            }
        }
    }

    /// <summary>
    /// rootless Docker takes the whole subordinate uid/gid range a user has in /etc/subuid and /etc/subgid.
    /// This reads the existing entries and appends one above their end (floor 100000, then a block of 65536),
    /// so the new block can't overlap anything the host already handed out.
    /// </summary>
    private async Task EnsureSubordinateIdsAsync()
    {
        // Each file is checked on its own: null means weltelio already has an entry there and that
        // side is left alone.
        var subuidRange = await ComputeMissingRangeAsync("/etc/subuid");
        var subgidRange = await ComputeMissingRangeAsync("/etc/subgid");
        if (subuidRange is null && subgidRange is null)
        {
            return;
        }
        LogMessage.AsInfo($"No subordinate ID range for weltelio yet - adding one...");
        var args = new List<string>();
        if (subuidRange is not null)
        {
            args.Add($"--add-subuids {subuidRange}");
        }
        if (subgidRange is not null)
        {
            args.Add($"--add-subgids {subgidRange}");
        }
        args.Add(WeltelioUser);
        // Only the missing side is passed, e.g. "--add-subgids 165536-231071 weltelio" when only
        // /etc/subgid lacks an entry.
        await RunStreamingOrThrowAsync("usermod", string.Join(' ', args), "usermod --add-subuids/--add-subgids");
        // The files are re-read, so a usermod that exited 0 without writing an entry still stops
        // the run.
        if ((subuidRange is not null && !await HasEntryAsync("/etc/subuid"))
            || (subgidRange is not null && !await HasEntryAsync("/etc/subgid")))
        {
            throw new SystemErrorException("Ran usermod to add a subordinate ID range for weltelio, but it still isn't present in /etc/subuid/ /etc/subgid.");
        }
        // Null entries are filtered out, so only the ranges actually added are named.
        LogMessage.AsSuccess("Added subordinate ID range(s) for weltelio: " + string.Join(", ", new[]
        {
            subuidRange is null ? null : $"subuid {subuidRange}",
            subgidRange is null ? null : $"subgid {subgidRange}"
        }.Where(s => s is not null)));
    }

    /// <summary>
    /// weltelio's home must be /var/lib/weltelio/home BEFORE rootless Docker sets up (socket, state and logs
    /// all derive from the XDG ids below that path).
    /// </summary>
    private static async Task EnsureHomeDirectoryAsync()
    {
        // MoveAsync reports through the two log callbacks and returns whether the home is now in
        // place.
        var moved = await Shared.Hosts.ServiceUserHome.MoveAsync(
            LogMessage.AsInfo,
            LogMessage.AsWarning);
        if (!moved)
        {
            throw new UserErrorException(
                "weltelio's home could not be moved to /var/lib/weltelio/home (see above). Everything installed " +
                "so far is kept and the steps are safe to repeat: run install-docker again once that is fixed.");
        }
    }

    /// <summary>
    /// Matches on a line starting with "weltelio:", so a user whose name merely begins with weltelio
    /// doesn't count.
    /// </summary>
    private static async Task<bool> HasEntryAsync(string path)
        => File.Exists(path) && (await File.ReadAllLinesAsync(path)).Any(l => l.StartsWith("weltelio:", StringComparison.Ordinal));

    /// <summary>
    /// Returns null when weltelio has an entry, else the next free block. E.g. a line
    /// "alice:100000:65536" ends at 165536, giving "165536-231071"; a missing or empty file gives
    /// "100000-165535". Lines without exactly three fields or with non-numeric numbers are skipped.
    /// </summary>
    private static async Task<string?> ComputeMissingRangeAsync(string path)
    {
        if (await HasEntryAsync(path))
        {
            return null;
        }
        const long floor = 100000;
        const long size = 65536;
        var maxEnd = floor;
        if (File.Exists(path))
        {
            foreach (var line in await File.ReadAllLinesAsync(path))
            {
                var parts = line.Split(':');
                if (parts.Length == 3 && long.TryParse(parts[1], out var start) && long.TryParse(parts[2], out var count))
                {
                    // Takes the highest end of any entry, not the last one, so gaps or an unsorted
                    // file can't make the new block overlap.
                    maxEnd = Math.Max(maxEnd, start + count);
                }
            }
        }
        var begin = Math.Max(floor, maxEnd);
        return $"{begin}-{begin + size - 1}";
    }

    /// <summary>
    /// Returns the first KEY= line's value with surrounding double quotes removed, e.g. ID="ubuntu"
    /// gives ubuntu; a missing file or key gives null.
    /// </summary>
    private static async Task<string?> ReadOsReleaseFieldAsync(string key)
    {
        if (!File.Exists("/etc/os-release"))
        {
            return null;
        }
        var line = (await File.ReadAllLinesAsync("/etc/os-release"))
            .FirstOrDefault(l => l.StartsWith(key + "=", StringComparison.Ordinal));
        return line?.Substring(key.Length + 1).Trim('"');
    }

    /// <summary>
    /// Streams stdout and stderr to the console with DEBIAN_FRONTEND set, and turns any non-zero
    /// exit into a SystemErrorException named after the step.
    /// </summary>
    private async Task RunStreamingOrThrowAsync(string fileName, string arguments, string description)
    {
        var exit = await ProcessRunner.RunStreamingAsync(
            fileName,
            arguments,
            line => Console.WriteLine(line),
            line => Console.Error.WriteLine(line),
            DebianFrontendEnv);
        if (exit != 0)
        {
            throw new SystemErrorException($"{description} failed with exit code {exit}.");
        }
    }
}
