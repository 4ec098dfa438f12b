/*
 * Runs CLI commands that need no service or module on the host: help, version, local configuration
 * and a confirmation prompt. Each test owns a Cli whose Home holds the .weltelio/cli.json that the
 * config commands write and read.
 */
using System.Text.Json;

namespace WelteLio.Tests;

public class StartTests
{
    [Fact]
    public void HelpListsEveryCommandGroup()
    {
        using var cli = new Cli();
        var (code, output, _) = cli.Run("--help");

        Assert.Equal(0, code);
        foreach (var command in new[] { "status", "login", "logout", "whoami", "config", "service", "module", "cert",
                     "sentinel", "registry", "ca", "host", "maintenance", "valkey" })
        {
            // Each group must start an indented line and be followed by whitespace, so a name that
            // only appears inside a description does not count.
            Assert.Matches($@"(?m)^\s+{command}\s", output);
        }
        // update must not appear as a command group.
        Assert.DoesNotMatch(@"(?m)^\s+update\s", output);
    }

    [Fact]
    public void VersionPrintsTheVersion()
    {
        using var cli = new Cli();
        var (code, output, _) = cli.Run("--version");

        Assert.Equal(0, code);
        Assert.StartsWith("weltelio version 1.0.0", output);
    }

    [Fact]
    public void ConfigSetIsWhatConfigShowReads()
    {
        using var cli = new Cli();
        Assert.Equal(0, cli.Run("config", "set", "--sentinel-url", "https://127.0.0.1:5380", "--registry-url", "http://127.0.0.1:5384").ExitCode);

        var (code, output, _) = cli.Run("config", "show", "-o", "json");

        Assert.Equal(0, code);
        using var json = JsonDocument.Parse(output);
        Assert.Equal("https://127.0.0.1:5380", json.RootElement.GetProperty("sentinelUrl").GetString());
        Assert.Equal("http://127.0.0.1:5384", json.RootElement.GetProperty("registryUrl").GetString());
        Assert.True(File.Exists(Path.Combine(cli.Home, ".weltelio", "cli.json")));
    }

    [Fact]
    public void ConfigSetRefusesAShortFingerprintAndKeepsTheFile()
    {
        using var cli = new Cli();
        // Writes a valid file first, so the refused set has a saved file to leave untouched.
        cli.Run("config", "set", "--registry-url", "http://127.0.0.1:5384");

        var (code, _, error) = cli.Run("config", "set", "--sentinel-url", "https://10.9.9.9", "--sentinel-ca-fingerprint", "abc");

        Assert.Equal(1, code);
        Assert.Contains("A root fingerprint is 64 hex characters", error);
        var saved = File.ReadAllText(Path.Combine(cli.Home, ".weltelio", "cli.json"));
        // The refusal exits with 1 and leaves the new sentinel URL out of the saved file.
        Assert.DoesNotContain("10.9.9.9", saved);
    }

    [Fact]
    public void ConfirmWithoutATerminalFailsInsteadOfWaiting()
    {
        using var cli = new Cli();
        // cert delete asks for confirmation; run this way it must exit with 1 and point to --yes.
        var (code, _, error) = cli.Run("cert", "delete", "example.org");

        Assert.Equal(1, code);
        Assert.Contains("--yes", error);
    }
}
