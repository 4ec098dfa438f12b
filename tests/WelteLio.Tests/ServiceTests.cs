/*
 * Runs the weltelio CLI's service commands for real against this host and checks what they leave:
 * config, unit and drop-in files, the service list, and the live processes found in /proc. The
 * constructor installs the hello module fresh for every test. Dispose undoes everything in
 * reverse: it stops and disables the unit, deletes the unit, drop-in directory, config and data,
 * and then removes the module, so each test starts without hello-1. The collection attribute joins
 * these tests to a definition that turns off parallel runs.
 */
using System.Runtime.Versioning;

namespace WelteLio.Tests;

/// <summary>
/// Service `hello-1` of module `hello` on this host, as root, with the daemonless systemctl of
/// `stubs/systemctl` first on PATH (.ci/run). The module is installed by hand as `module install`
/// leaves one; its executable says hello and runs until it is stopped.
/// </summary>
[Collection(Name)]
[SupportedOSPlatform("linux")]
public sealed class ServiceTests : IDisposable
{
    /// <summary>
    /// Also the collection name, and it must equal the string in the CollectionDefinition below or
    /// the tests leave that collection.
    /// </summary>
    private const string Name = "hello-1";
    private const string ModuleDirectory = "/var/lib/weltelio/modules/hello";
    private const string Config = "/etc/weltelio/hello-1.yaml";
    private const string Unit = "/etc/systemd/system/weltelio-hello-1.service";
    /// <summary>
    /// Dispose deletes this file's whole directory, not only the file.
    /// </summary>
    private const string DropIn = "/etc/systemd/system/weltelio-hello-1.service.d/10-sandbox.conf";
    private const string Data = "/var/lib/weltelio/services/hello-1";

    /// <summary>
    /// xUnit builds a new instance per test, so every test gets its own Cli, disposed last in
    /// Dispose.
    /// </summary>
    private readonly Cli _cli = new();

    public ServiceTests()
    {
        // The script prints its user and arguments, then sleeps in a loop, so a started unit keeps
        // a process that Processes can find by its command line.
        HostSetup.InstallModule("hello", "says hello and runs until stopped", "hello.sh",
            "#!/bin/sh\necho \"hello from $(id -un): $*\"\nwhile :; do sleep 1; done\n");
    }

    public void Dispose()
    {
        // Run discards exit codes, so stopping or disabling a unit that a test never created does
        // not fail teardown.
        Run("systemctl", "stop", "weltelio-hello-1.service");
        Run("systemctl", "disable", "weltelio-hello-1.service");
        // File.Delete is a no-op for a missing file, so tests that never created these files still
        // tear down.
        File.Delete(Unit);
        if (Directory.Exists(Path.GetDirectoryName(DropIn))) Directory.Delete(Path.GetDirectoryName(DropIn)!, true);
        File.Delete(Config);
        if (Directory.Exists(Data)) Directory.Delete(Data, true);
        // The module goes last, after the service files that point into its directory.
        HostSetup.RemoveModule("hello");
        _cli.Dispose();
    }

    [Fact]
    public void CreateWritesConfigUnitAndSharedSandbox()
    {
        var (code, _, error) = _cli.Run("service", "create", Name, "--module", "hello");

        // On failure the assertion message is the CLI's stderr.
        Assert.True(code == 0, error);
        Assert.Contains("# Configuration for hello-1", File.ReadAllText(Config));
        // The module directory joined with the script name, followed by --config and the config
        // path; Processes matches this same command line.
        Assert.Contains($"ExecStart={ModuleDirectory}/hello.sh --config {Config}", File.ReadAllText(Unit));
        // Shared's sandbox, not the CLI's older one, keeps the modules read-only.
        Assert.Contains("ReadOnlyPaths=/var/lib/weltelio/modules", File.ReadAllText(DropIn));
    }

    [Fact]
    public void CreateOfAModuleNotInstalledOrNamingAProgramOutsideItFails()
    {
        var (code, _, error) = _cli.Run("service", "create", Name, "--module", "hello-missing");

        Assert.NotEqual(0, code);
        Assert.Contains("Module 'hello-missing' is not installed. Please install it first.", error);
        // The refused create must leave no unit behind.
        Assert.False(File.Exists(Unit));

        // A definition whose executable is an absolute path leads out of the module: refused.
        File.WriteAllText(Path.Combine(ModuleDirectory, "weltelio.module.json"), """{"name":"hello","executable":"/bin/sh"}""");
        var (rooted, _, rootedError) = _cli.Run("service", "create", Name, "--module", "hello");
        Assert.NotEqual(0, rooted);
        Assert.Contains("invalid 'executable' field", rootedError);
        Assert.False(File.Exists(Unit));
    }

    [Fact]
    public void ListShowsTheService()
    {
        Create();

        var (code, output, _) = _cli.Run("service", "list");

        Assert.Equal(0, code);
        // Columns are name, config, boot state, module and run state; a newly created service is
        // disabled and stopped.
        Assert.Matches(@"\| hello-1 +\| /etc/weltelio/hello-1\.yaml +\| disabled +\| hello +\| stopped +\|", output);
    }

    [Fact]
    public void StartRunsItsProcessAndShowAndListSayActive()
    {
        Create();

        Assert.Equal(0, _cli.Run("service", "start", Name).ExitCode);

        // This checks a real process in /proc rather than trusting systemctl's answer.
        Assert.NotEmpty(Processes());
        Assert.Contains("Active: active (running)", _cli.Run("service", "show", Name).Output);
        Assert.Matches(@"\| hello-1 .*\| running \|", _cli.Run("service", "list").Output);
    }

    [Fact]
    public void ShowOfAStoppedServiceGivesItsStatus()
    {
        Create();

        Assert.Contains("Active: inactive (dead)", _cli.Run("service", "show", Name).Output);
        // For an unknown name, show passes systemctl's own message through on stderr.
        Assert.Contains("Unit weltelio-hello-2.service could not be found.", _cli.Run("service", "show", "hello-2").Error);
    }

    [Fact]
    public void LogsRunsJournalctlForTheUnit()
    {
        Create();

        // -v makes the CLI echo the command it runs on stderr, which is what the next assertion
        // reads.
        var (code, _, error) = _cli.Run("service", "logs", Name, "-n", "5", "-v");

        Assert.Equal(0, code);
        Assert.Contains("$ journalctl -u weltelio-hello-1.service --no-pager -n 5", error);
        Assert.DoesNotContain("journalctl exited", error);
    }

    [Fact]
    public void LifecycleVerbsDoWhatTheySay()
    {
        Create();
        Assert.Equal(0, _cli.Run("service", "start", Name).ExitCode);
        var first = Processes();

        Assert.Equal(0, _cli.Run("service", "restart", Name).ExitCode);
        var second = Processes();
        Assert.NotEmpty(second);
        // No PID in common means restart replaced the process instead of keeping the old one.
        Assert.Empty(first.Intersect(second));

        Assert.Equal(0, _cli.Run("service", "enable", Name).ExitCode);
        Assert.Matches(@"\| hello-1 .*\| enabled +\|", _cli.Run("service", "list").Output);
        Assert.Equal(0, _cli.Run("service", "disable", Name).ExitCode);
        Assert.Matches(@"\| hello-1 .*\| disabled +\|", _cli.Run("service", "list").Output);

        Assert.Equal(0, _cli.Run("service", "stop", Name).ExitCode);
        Assert.Empty(Processes());

        // With hello-1 the only service here, --all must bring its process back up.
        Assert.Equal(0, _cli.Run("service", "start", "--all").ExitCode);
        Assert.NotEmpty(Processes());
        Assert.Equal(0, _cli.Run("service", "stop", "--all").ExitCode);
        Assert.Empty(Processes());
    }

    [Fact]
    public void DeleteRemovesTheUnitAndKeepsTheConfig()
    {
        Create();
        Assert.Equal(0, _cli.Run("service", "start", Name).ExitCode);

        var (code, _, error) = _cli.Run("service", "delete", Name, "-y");

        Assert.True(code == 0, error);
        Assert.Empty(Processes());
        Assert.False(File.Exists(Unit));
        Assert.False(File.Exists(DropIn));
        Assert.True(File.Exists(Config));
        Assert.DoesNotContain("hello-1", _cli.Run("service", "list").Output);
    }

    [Fact]
    public void FixPermissionsSetsOwnersAndModes()
    {
        Create();
        var executable = Path.Combine(ModuleDirectory, "hello.sh");
        Run("chown", "weltelio:weltelio", executable);
        // 0b111_111_101 is rwxrwxr-x (775), group-writable, so the command must strip group write
        // to reach the expected 755.
        File.SetUnixFileMode(executable, (UnixFileMode)0b111_111_101);
        Run("chown", "root:root", Config);
        // Created by root, so the data directory starts out with the wrong owner.
        Directory.CreateDirectory(Data);

        var (code, output, error) = _cli.Run("host", "fix-permissions");

        Assert.True(code == 0, output + error);
        // The modules are root's and not writable by others, the services' config and data the service user's.
        Assert.Equal("root:root 755", Run("stat", "-c", "%U:%G %a", executable));
        Assert.Equal("weltelio:weltelio", Run("stat", "-c", "%U:%G", Config));
        Assert.Equal("weltelio:weltelio", Run("stat", "-c", "%U:%G", Data));
        // The storage root is root's once the service user's home is its own directory.
        Assert.Equal("root", Run("stat", "-c", "%U", "/var/lib/weltelio"));
        // Masks the group and other write bits; a result of zero means neither bit is set.
        Assert.Equal((UnixFileMode)0, File.GetUnixFileMode("/var/lib/weltelio") & (UnixFileMode.GroupWrite | UnixFileMode.OtherWrite));
    }

    [Fact]
    public void StatusReportsTheServiceAndWhatComesNext()
    {
        Create();

        var (code, output, _) = _cli.Run("status");

        Assert.Equal(0, code);
        // Two-space indent, then name, module, and "stopped, not at boot" for a service that is
        // created but neither started nor enabled.
        Assert.Matches(@"(?m)^  hello-1 +hello +stopped, not at boot$", output);
        Assert.Contains("Next", output);
        Assert.Contains("weltelio host harden", output);
    }

    private void Create()
    {
        var (code, output, error) = _cli.Run("service", "create", Name, "--module", "hello");
        Assert.True(code == 0, output + error);
    }

    /// <summary>The running processes of hello-1's executable (a stopped one may linger as a zombie, without a command line).</summary>
    private static IReadOnlyList<int> Processes() =>
        Directory.EnumerateDirectories("/proc")
            .Select(Path.GetFileName)
            .Where(pid => pid!.All(char.IsAsciiDigit))
            .Where(pid =>
            {
                // Only directory names made entirely of digits are PIDs; the others in /proc are
                // skipped before reaching here.
                try
                {
                    // cmdline separates arguments with NUL and ends with one, so requiring the
                    // final \0 stops a longer config path from matching.
                    return File.ReadAllText($"/proc/{pid}/cmdline").Contains($"{ModuleDirectory}/hello.sh\0--config\0{Config}\0");
                }
                catch (IOException)
                {
                    // A process that ends between the listing and the read throws an IOException,
                    // such as file-not-found, and is left out.
                    return false;
                }
            })
            .Select(pid => int.Parse(pid!))
            .ToList();

    /// <summary>
    /// Keeps only the trimmed stdout; stderr and the exit code are dropped.
    /// </summary>
    private static string Run(string program, params string[] args) => HostSetup.Run(program, args).Output.Trim();
}

/// <summary>
/// The service tests run alone: `--all` and `host fix-permissions` act on every service and
/// directory of the host.
/// </summary>
[CollectionDefinition("hello-1", DisableParallelization = true)]
public sealed class ServiceTestsCollection;
