using System.Diagnostics;
using System.Runtime.Versioning;
using System.Text.Json.Nodes;
using WelteLio.Shared.Hosts.Hardening;
using WelteLio.Shared.Models.Hosts;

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
        var project = Path.Combine(HostSetup.RepositoryRoot(), "WelteLio.CLI");
        var configuration = new DirectoryInfo(Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory)).Parent!.Name;
        var (packed, packOutput, packError) = HostSetup.Run("dotnet", "pack", project, "--no-build", "-c", configuration, "-o", feed);
        Assert.True(packed == 0, packOutput + packError);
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
}

/// <summary>
/// `host report` against Warden: service warden-1 of module warden, the module installed by hand as
/// `module install` leaves one, its executable the Warden stand-in. As root, with the daemonless systemctl
/// first on PATH (.ci/run); in the service tests' collection, which runs alone (they act on every service).
/// </summary>
[Collection("hello-1")]
[SupportedOSPlatform("linux")]
public sealed class WardenReportTests : IDisposable
{
    private const string Service = "warden-1";

    private readonly Cli _cli = new();
    // Warden's storage (storage:path of its configuration), its socket and the report the stand-in serves.
    private readonly string _storage = Directory.CreateTempSubdirectory("weltelio-warden-").FullName;
    private string Config => Path.Combine(_storage, "warden-1.yaml");
    private string Socket => Path.Combine(_storage, "warden", "warden.sock");
    private string Report => Path.Combine(_storage, "report.json");

    public WardenReportTests()
    {
        HostSetup.InstallModule("warden", "the Warden stand-in", "warden.sh",
            $"#!/bin/sh\nexec dotnet {Path.Combine(AppContext.BaseDirectory, "warden-standin.dll")} \"$@\" --report={Report}\n");
        File.WriteAllText(Config, $"storage:\n  path: {_storage}\n");
    }

    public void Dispose()
    {
        // `service delete` stops Warden and removes its units, executor and root copies.
        _cli.Run("service", "delete", Service, "-y");
        File.Delete("/var/log/journal/weltelio-warden-1.service.log");
        foreach (var unit in new[] { "weltelio-warden-1.service", "weltelio-warden-1-executor.path" })
            File.Delete($"/run/systemd/{unit}.lock");
        HostSetup.RemoveModule("warden");
        Directory.Delete(_storage, true);
        _cli.Dispose();
    }

    [Fact]
    public void ReportShowsWhatWardenServes()
    {
        Create();
        Assert.Equal(0, _cli.Run("service", "start", Service).ExitCode);
        for (var waited = 0; !File.Exists(Socket) && waited < 300; waited++) Thread.Sleep(100);

        var (early, _, earlyError) = _cli.Run("host", "report");
        Assert.Equal(1, early);
        Assert.Contains("Warden has collected no report yet", earlyError);

        File.WriteAllText(Report, $$"""
            {"host":"warden-test-host","collectedAt":"{{DateTimeOffset.UtcNow:O}}","wardenVersion":"0.9.1",
             "os":"Debian GNU/Linux 12","kernel":"6.1.0-test","uptimeSeconds":180000,
             "rebootRequired":true,"rebootRequiredBy":["linux-image-6.1.0-test"],
             "updates":{"pending":3,"security":1,"securityPackages":["openssl"]},
             "hardening":{"profileVersion":2,"deviations":["/etc/sysctl.d/90-weltelio.conf changed"]},
             "listeningPorts":[22,443],
             "services":[{"name":"warden-1","module":"warden","version":"1.0.0","active":true,"sandboxed":false}],
             "errors":["lynis is not installed"]}
            """);
        var (code, output, error) = _cli.Run("host", "report");

        Assert.True(code == 0, output + error);
        Assert.Contains("warden-test-host - Debian GNU/Linux 12, kernel 6.1.0-test, up 2 days", output);
        Assert.Contains("(just now) by Warden 0.9.1", output);
        Assert.Contains("3 pending, 1 of them security: openssl", output);
        Assert.Contains("reboot required by linux-image-6.1.0-test", output);
        Assert.Contains("profile 2, 1 deviation(s):", output);
        Assert.Contains("Listening beyond loopback: 22, 443", output);
        Assert.Matches(@"warden-1 +warden +1\.0\.0 +running, no sandbox", output);
        Assert.Contains("Couldn't find out: lynis is not installed", output);

        var (jsonCode, json, _) = _cli.Run("host", "report", "-o", "json");
        Assert.Equal(0, jsonCode);
        var report = JsonNode.Parse(json)!;
        Assert.Equal("warden-test-host", (string?)report["host"]);
        Assert.Equal(1, (int?)report["updates"]!["security"]);
        Assert.Equal(2, (int?)report["hardening"]!["profileVersion"]);
        Assert.Equal("warden", (string?)report["services"]![0]!["module"]);
    }

    [Fact]
    public void ReportRefusesWithoutARunningWarden()
    {
        var (none, _, noneError) = _cli.Run("host", "report");
        Assert.Equal(1, none);
        Assert.Contains("No Warden on this host", noneError);

        Create();
        var (code, _, error) = _cli.Run("host", "report");

        // The socket it looks for is under the storage path of Warden's own configuration.
        Assert.Equal(1, code);
        Assert.Contains($"Warden isn't running here ({Socket} is missing)", error);
    }

    private void Create()
    {
        var (code, output, error) = _cli.Run("service", "create", Service, "--module", "warden", "--privileged", "--config", Config);
        Assert.True(code == 0, output + error);
    }
}

/// <summary>
/// `host harden` on this host, which lacks systemd as process 1: `/run/systemd/system` is made for each run
/// (and taken away after, when it wasn't there). Only the report mode runs as root - `--apply` would change
/// the host. In the service tests' collection, which runs alone: the real systemctl acts otherwise while that
/// folder exists.
/// </summary>
[Collection("hello-1")]
[SupportedOSPlatform("linux")]
public sealed class HardenTests : IDisposable
{
    private const string SystemdRuntime = "/run/systemd/system";
    // A service configuration with listeners, as warden-1's.
    private const string Config = "/etc/weltelio/warden-1.yaml";
    // root's keys: root holds one in these tests (one is made when there are none, and taken away after).
    private const string RootKeys = "/root/.ssh/authorized_keys";

    private readonly Cli _cli = new();
    private readonly bool _madeSystemdRuntime = !Directory.Exists(SystemdRuntime);
    private readonly bool _madeRootKeys = !File.Exists(RootKeys);

    public HardenTests()
    {
        Directory.CreateDirectory(SystemdRuntime);
        if (!_madeRootKeys) return;
        Directory.CreateDirectory(Path.GetDirectoryName(RootKeys)!);
        File.WriteAllText(RootKeys, "ssh-ed25519 AAAAC3NzaC1lZDI1NTE5AAAAIFx0ZXN0LWtleS1vZi10aGUtaGFyZGVuLXRlc3Q test\n");
    }

    public void Dispose()
    {
        if (_madeSystemdRuntime) Directory.Delete(SystemdRuntime);
        if (_madeRootKeys) File.Delete(RootKeys);
        File.Delete(Config);
        _cli.Dispose();
    }

    [Fact]
    public void HardenWithoutApplyShowsThePlanAndChangesNothing()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Config)!);
        File.WriteAllText(Config, "http:\n  endpoint: 0.0.0.0:58443\ngrpc:\n  endpoint: 0.0.0.0:58444\n  allowFrom: [ 10.1.2.0/24 ]\n");
        var before = ProfileFiles();

        var (code, output, error) = _cli.Run("host", "harden");

        Assert.True(code == 0, output + error);
        Assert.Contains("Hardening profile v2:", output);
        // The services' listeners come from their configurations: open, or open to their allowFrom only.
        Assert.Matches(@"Inbound open: SSH, ICMP, DHCP.*\b58443\b", output);
        Assert.Contains("Inbound from 10.1.2.0/24 only: 58444 (grpc:allowFrom / http:allowFrom)", output);
        Assert.Matches(@"(new|unchanged|changed) +/etc/ssh/sshd_config\.d/10-weltelio\.conf", output);
        Assert.Contains("Nothing changed. Run again with --apply to change the host.", output);
        Assert.Equal(before, ProfileFiles());

        // Only `nobody` may log in, and it has no key: passwords stay, although root has one.
        var (restricted, restrictedOutput, restrictedError) = _cli.Run("host", "harden", "--ssh-user", "nobody");
        Assert.True(restricted == 0, restrictedOutput + restrictedError);
        Assert.Contains("passwords stay allowed", restrictedOutput);
    }

    [Fact]
    public void HardenRefusesAUserOtherThanRoot()
    {
        var start = new ProcessStartInfo("runuser") { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in new[] { "-u", "nobody", "--", "dotnet", Path.Combine(AppContext.BaseDirectory, "weltelio.dll"), "host", "harden" })
            start.ArgumentList.Add(arg);
        start.Environment["HOME"] = _cli.Home;
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();

        Assert.Equal(1, process.ExitCode);
        Assert.Contains("harden must be run as root.", error + output.Result);
    }

    /// <summary>The profile's files and the hardening record, with what they hold (null: not there).</summary>
    private static Dictionary<string, string?> ProfileFiles() =>
        HardeningProfile.AllPaths.Append(HardeningRecord.Path)
            .ToDictionary(path => path, path => File.Exists(path) ? File.ReadAllText(path) : null);
}
