using System.Diagnostics;

namespace WelteLio.Tests;

public class HostTests
{
    [Fact]
    public void UpdateCliInstallsTheToolFromTheConfiguredFeed()
    {
        using var cli = new Cli();
        // The CLI as its users get it: packed as the weltelio.cli tool, served by a feed the
        // user's NuGet configuration names.
        var feed = Path.Combine(cli.Home, "feed");
        var project = Path.Combine(RepositoryRoot(), "002_WelteLioCLI");
        var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent!.Name;
        var (packed, packOutput) = Run("dotnet", "pack", project, "--no-build", "-c", configuration, "-o", feed);
        Assert.True(packed == 0, packOutput);
        Directory.CreateDirectory(Path.Combine(cli.Home, ".nuget", "NuGet"));
        File.WriteAllText(Path.Combine(cli.Home, ".nuget", "NuGet", "NuGet.Config"),
            $"<configuration><packageSources><clear /><add key=\"local\" value=\"{feed}\" /></packageSources></configuration>");

        var (code, output, _) = cli.Run("host", "update-cli");

        Assert.Equal(0, code);
        Assert.Contains("CLI updated successfully", output);
        Assert.True(File.Exists(Path.Combine(cli.Home, ".dotnet", "tools", "weltelio")));
    }

    [Fact]
    public void DnsRefusesANameForSentinel()
    {
        using var cli = new Cli();
        var (code, _, error) = cli.Run("host", "dns", "sentinel.internal", "-y");

        Assert.Equal(1, code);
        Assert.Contains("'sentinel.internal' is no address", error);
    }

    [Fact]
    public void DnsChecksTheHostsResolverBeforeChangingIt()
    {
        using var cli = new Cli();
        var resolvConf = File.ReadAllText("/etc/resolv.conf");

        var (code, _, error) = cli.Run("host", "dns", "127.0.0.1", "-y");

        // This machine runs neither systemd-resolved nor ifupdown: the job stops with its own
        // explanation and leaves the resolver as it was.
        Assert.Equal(1, code);
        Assert.Contains("systemd-resolved doesn't run on this host", error);
        Assert.Equal(resolvConf, File.ReadAllText("/etc/resolv.conf"));
    }

    [Fact]
    public void InstallDockerRunsUpToDockersDownloadSite()
    {
        using var cli = new Cli();
        var (code, output, error) = cli.Run("host", "install-docker");

        // Docker's apt source is out of reach here: the job gets as far as fetching its key.
        Assert.Equal(2, code);
        Assert.Contains("downloading Docker's GPG key failed", error);
    }

    internal static string RepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "WelteLio.sln"))) directory = directory.Parent!;
        return directory.FullName;
    }

    private static (int ExitCode, string Output) Run(string program, params string[] args)
    {
        var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result + error);
    }
}
