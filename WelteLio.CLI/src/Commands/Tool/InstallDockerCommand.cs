using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Services;
 
namespace WelteLio.CLI.Commands.Tool;
 
/// <summary>
/// Installs rootless Docker (Docker Engine, runs without root) for the `weltelio` service user.
/// Designed to be idempotent: missing steps are added without disturbing a correct existing rootless
/// install, so the whole command is safe to re-run.
///
/// Calls out directly to apt-get / loginctl / systemctl / su as a host-provisioning step. Requires root.
/// </summary>
public class InstallDockerCommand : BaseCommand
{
    private const string WeltelioUser = "weltelio";
 
    // weltelio may have an empty home directory (`-d` / home ""). `dockerd-rootless-setuptool.sh`'s
    // `docker context create rootless --docker host=unix://$XDG_RUNTIME_DIR/docker.sock` aborts with
    // "destination filename is empty" under that setting, so a real home directory is needed.
    private const string WeltelioHome = "/var/lib/weltelio";
 
    // Non-interactive apt-get, same -o options the env-var workaround many scripts use.
    private const string AptNonInteractiveArgs = "-o Dpkg::Use-Pty=0";
 
    public InstallDockerCommand() : base("install-docker", "Install rootless Docker for the weltelio service user")
    {
    }
 
    protected override async Task ExecuteAsync()
    {
        // The checks run cheapest first and before anything is changed, so a wrong host fails with
        // no partial install.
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
 
        // ---------------------------------------------------------------- Preflight
        if ((await ProcessRunner.RunAsync("id", WeltelioUser)).ExitCode != 0)
        {
            throw new UserErrorException($"User '{WeltelioUser}' does not exist on this host - install a module that creates it first.");
        }
 
        // ID falls back to debian, but the codename has no fallback because the repo line cannot
        // be built without it.
        string distro = await ReadOsReleaseFieldAsync("ID") ?? "debian";
        string codename = await ReadOsReleaseFieldAsync("VERSION_CODENAME")
            ?? throw new SystemErrorException("Could not determine this host's Debian/Ubuntu codename from /etc/os-release.");
 
        // ------------------------------------------------ Host-wide apt-repo + package install
        ProcessResult archResult = await ProcessRunner.RunAsync("dpkg", "--print-architecture");
        // The exit code is not checked, so an empty arch would give "arch=" in the repo line.
        string arch = archResult.StandardOutput.Trim();
 
        LogMessage.AsInfo("Adding Docker's official apt repository...");
 
        // The first update refreshes the package lists before prerequisites install; the second,
        // after docker.list exists, picks up Docker's repository.
        await RunStreamingOrThrowAsync("apt-get", $"{AptNonInteractiveArgs} update -qq", "apt-get update");
        await RunStreamingOrThrowAsync("apt-get", $"{AptNonInteractiveArgs} install -y -qq ca-certificates curl gnupg", "installing prerequisites");
        await RunStreamingOrThrowAsync("install", "-m 0755 -d /etc/apt/keyrings", "creating /etc/apt/keyrings");
        await RunStreamingOrThrowAsync("curl", $"-fsSL https://download.docker.com/linux/{distro}/gpg -o /etc/apt/keyrings/docker.asc", "downloading Docker's GPG key");
        await RunStreamingOrThrowAsync("chmod", "a+r /etc/apt/keyrings/docker.asc", "chmod docker.asc");
 
        // Written with File.WriteAllTextAsync rather than through a shell, so nothing in it gets expanded.
        string repoLine = $"deb [arch={arch} signed-by=/etc/apt/keyrings/docker.asc] https://download.docker.com/linux/{distro} {codename} stable";
        // Overwritten on every run, so re-running replaces the line instead of appending a
        // duplicate.
        await File.WriteAllTextAsync("/etc/apt/sources.list.d/docker.list", repoLine + "\n");
 
        LogMessage.AsInfo("Installing Docker (rootless) packages...");
 
        await RunStreamingOrThrowAsync("apt-get", $"{AptNonInteractiveArgs} update -qq", "apt-get update");
        await RunStreamingOrThrowAsync("apt-get",
            $"{AptNonInteractiveArgs} install -y -qq uidmap dbus-user-session docker-ce docker-ce-cli containerd.io docker-buildx-plugin docker-compose-plugin docker-ce-rootless-extras",
            "apt-get install");
 
        LogMessage.AsSuccess("Docker packages installed.");
 
        // ---------------------------------------- weltelio-specific rootless setup
        await EnsureSubordinateIdsAsync();
        await EnsureHomeDirectoryAsync();
 
        LogMessage.AsInfo("Running rootless setup as weltelio...");
 
        ProcessResult uidResult = await ProcessRunner.RunAsync("id", "-u weltelio");
        string uid = uidResult.StandardOutput.Trim();
        // The runtime directory uses the numeric UID, e.g. UID 998 gives /run/user/998, to match
        // what the user systemd instance expects.
        string runtimeDir = $"/run/user/{uid}";
 
        Directory.CreateDirectory(runtimeDir);
        await RunStreamingOrThrowAsync("chown", $"{WeltelioUser}:{WeltelioUser} {runtimeDir}", "preparing XDG_RUNTIME_DIR");
 
        LogMessage.AsInfo("Enabling lingering so the daemon survives without an interactive login...");
        await RunStreamingOrThrowAsync("loginctl", $"enable-linger {WeltelioUser}", "loginctl enable-linger");
        // Started explicitly so systemctl --user in the next steps finds a running user manager
        // instead of waiting for lingering to start it.
        await RunStreamingOrThrowAsync("systemctl", $"start user@{uid}.service", "starting the user systemd instance");
 
        // HOME and XDG_RUNTIME_DIR are passed explicitly because su does not set XDG_RUNTIME_DIR,
        // and the setuptool builds the socket path from it.
        string setupEnv = $"HOME=/var/lib/weltelio XDG_RUNTIME_DIR={runtimeDir}";
 
        await RunStreamingOrThrowAsync("su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} dockerd-rootless-setuptool.sh install\"",
            "dockerd-rootless-setuptool.sh install");
 
        await RunStreamingOrThrowAsync("su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} systemctl --user enable --now docker\"",
            "systemctl --user enable --now docker");
 
        // ---------------------------------------------------------------- Verify
        LogMessage.AsInfo("Verifying...");
 
        // Run directly instead of through RunStreamingOrThrowAsync, so a failure reports that the
        // install is not working rather than just the exit code.
        int exitCode = await ProcessRunner.RunStreamingAsync(
            "su",
            $"-s /bin/bash - {WeltelioUser} -c \"{setupEnv} docker info\"",
            Console.WriteLine,
            Console.Error.WriteLine,
            DebianFrontendEnv,
            CancellationToken.None);
 
        if (exitCode != 0)
        {
            throw new SystemErrorException($"'docker info' failed as the {WeltelioUser} user - rootless Docker is not working. See the output above for details.");
        }
 
        LogMessage.AsSuccess("Rootless Docker is installed and running for the weltelio user.");
    }
 
    private static readonly IReadOnlyDictionary<string, string> DebianFrontendEnv =
        new Dictionary<string, string> { ["DEBIAN_FRONTEND"] = "noninteractive" };
 
    /// <summary>
    /// Ensures weltelio has at least one entry in both /etc/subuid and /etc/subgid - rootless Docker's
    /// Setuptool refuses to run without one ("no ranges were granted" / "a subuids entry in /etc/subuid
    /// is required"), and `useradd -r` does not allocate either by default regardless of what
    /// /etc/login.defs says. `usermod --add-subuids/--add-subgids` writes the /etc/subuid/subgid
    /// entry, so it also works for a user that already owns processes.
    /// </summary>
    private async Task EnsureSubordinateIdsAsync()
    {
        // Each file is checked on its own, so a user with only one of the two entries gets just
        // the missing one.
        string? subuidRange = await ComputeMissingRangeAsync("/etc/subuid");
        string? subgidRange = await ComputeMissingRangeAsync("/etc/subgid");
 
        if (subuidRange is null && subgidRange is null)
        {
            return;
        }
 
        LogMessage.AsInfo("No subordinate ID range for weltelio yet - adding one...");
 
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
 
        await RunStreamingOrThrowAsync("usermod", string.Join(' ', args), "usermod --add-subuids/--add-subgids");
 
        // usermod succeeding is not taken as proof; both files are reread so a silent no-op still
        // fails here.
        if (subuidRange is not null && !await HasEntryAsync("/etc/subuid") ||
            subgidRange is not null && !await HasEntryAsync("/etc/subgid"))
        {
            throw new SystemErrorException("Ran usermod to add a subordinate ID range for weltelio, but it still isn't present in /etc/subuid/ /etc/subgid.");
        }
 
        LogMessage.AsSuccess($"Added subordinate ID range(s) for weltelio: {string.Join(", ", new[] { subuidRange is not null ? $"subuid {subuidRange}" : null, subgidRange is not null ? $"subgid {subgidRange}" : null }.Where(s => s is not null))}");
    }
 
    /// <summary>
    /// Ensures weltelio's home directory is /var/lib/weltelio rather than its `-d ""` default. Without
    /// this, `dockerd-rootless-setuptool.sh`'s `docker context create rootless --docker
    /// host=unix://$XDG_RUNTIME_DIR/docker.sock` aborts with "destination filename is empty". Only
    /// `usermod -d` is used - it edits /etc/passwd and moves no files - so this is refused when the user
    /// is currently running processes rather than silently half-applied.
    /// </summary>
    private async Task EnsureHomeDirectoryAsync()
    {
        ProcessResult passwdResult = await ProcessRunner.RunAsync("getent", $"passwd {WeltelioUser}");
        // passwd fields are name:pw:uid:gid:gecos:home:shell, so index 5 is the home directory.
        string[] fields = passwdResult.StandardOutput.Trim().Split(':');
 
        if (fields.Length < 6)
        {
            throw new SystemErrorException($"Could not read /etc/passwd entry for {WeltelioUser}.");
        }
 
        if (fields[5] == WeltelioHome)
        {
            return;
        }
 
        // pgrep exits 0 only when it matches a process; usermod -d on a user with running
        // processes is refused here instead.
        if ((await ProcessRunner.RunAsync("pgrep", $"-u {WeltelioUser}")).ExitCode == 0)
        {
            throw new UserErrorException(
                $"{WeltelioUser} is currently running processes, so its home directory can't be changed to {WeltelioHome} " +
                $"(it is '{fields[5]}'). Stop the services running as {WeltelioUser} on this host, run install-docker again, " +
                "then start them again. Everything installed so far is kept and the steps are safe to repeat.");
        }
 
        LogMessage.AsInfo($"Setting {WeltelioUser}'s home directory to {WeltelioHome} (was '{fields[5]}')...");
 
        // Created before usermod so the new home exists as soon as passwd points to it.
        Directory.CreateDirectory(WeltelioHome);
        await RunStreamingOrThrowAsync("usermod", $"-d {WeltelioHome} {WeltelioUser}", "usermod -d (setting home directory)");
        await RunStreamingOrThrowAsync("chown", $"{WeltelioUser}:{WeltelioUser} {WeltelioHome}", "chown home directory");
    }
 
    /// <summary>
    /// Matches "weltelio:" with the colon so a user like "weltelio2" is not counted.
    /// </summary>
    private static async Task<bool> HasEntryAsync(string path) =>
        File.Exists(path) && (await File.ReadAllLinesAsync(path))
            .Any(l => l.StartsWith($"{WeltelioUser}:", StringComparison.Ordinal));
 
    /// <summary>
    /// Returns a "<start>-<end>" range to pass to `usermod --add-subuids/--add-subgids`, or null if an
    /// entry for weltelio is already present. The range holds 65536 IDs and starts at 100000 unless an
    /// existing allocation reaches further, so it never collides with anything already in the file
    /// rather than assuming /etc/subuid is pristine.
    /// </summary>
    private static async Task<string?> ComputeMissingRangeAsync(string path)
    {
        if (await HasEntryAsync(path))
        {
            return null;
        }
 
        const long subuidMin = 100000L;
        const long idCount = 65536L;
 
        // Start is the end of the highest existing range, never below 100000. With
        // "a:100000:65536" the new range is 165536-231071.
        long maxEnd = subuidMin;
 
        if (File.Exists(path))
        {
            foreach (string line in await File.ReadAllLinesAsync(path))
            {
                string[] parts = line.Split(':');
 
                // Lines without exactly three fields or with non-numeric values are skipped rather
                // than failing.
                if (parts.Length == 3 &&
                    long.TryParse(parts[1], out long start) &&
                    long.TryParse(parts[2], out long count))
                {
                    maxEnd = Math.Max(maxEnd, start + count);
                }
            }
        }
 
        long rangeStart = Math.Max(subuidMin, maxEnd);
        return $"{rangeStart}-{rangeStart + idCount - 1}";
    }
 
    // Pulls the value of a single field from a KEY=VALUE-style file (e.g. /etc/os-release), stripping
    // any quotes - the same shape every distro's os-release uses. Returns null if the key isn't present.
    private static async Task<string?> ReadOsReleaseFieldAsync(string key)
    {
        if (!File.Exists("/etc/os-release"))
        {
            return null;
        }
 
        string? line = (await File.ReadAllLinesAsync("/etc/os-release"))
            .FirstOrDefault(l => l.StartsWith($"{key}=", StringComparison.Ordinal));
 
        // Drops "KEY=" and surrounding quotes: VERSION_CODENAME="bookworm" gives bookworm.
        return line?[(key.Length + 1)..].Trim('"');
    }
 
    private async Task RunStreamingOrThrowAsync(string fileName, string arguments, string description)
    {
        // Every step gets DEBIAN_FRONTEND=noninteractive so package scripts never stop to prompt.
        int exitCode = await ProcessRunner.RunStreamingAsync(fileName, arguments, Console.WriteLine, Console.Error.WriteLine, DebianFrontendEnv);
        if (exitCode != 0)
        {
            throw new SystemErrorException($"{description} failed with exit code {exitCode}.");
        }
    }
}
