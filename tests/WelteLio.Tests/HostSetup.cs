using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Versioning;
using System.Text.Json.Nodes;

namespace WelteLio.Tests;

/// <summary>What the tests on this host share: modules put in by hand, programs run, free ports, the repository.</summary>
internal static class HostSetup
{
    private const string Modules = "/var/lib/weltelio/modules";
    private const string Manifest = "/var/lib/weltelio/modules/manifest.json";

    /// <summary>
    /// Installs module <paramref name="name"/> 1.0.0 by hand as `module install` leaves one: its folder with its
    /// definition and its executable holding <paramref name="script"/>, and its entry in the shared manifest.
    /// </summary>
    [SupportedOSPlatform("linux")]
    public static void InstallModule(string name, string description, string executable, string script)
    {
        var directory = Path.Combine(Modules, name);
        Directory.CreateDirectory(directory);
        File.WriteAllText(Path.Combine(directory, "weltelio.module.json"),
            $$"""{"name":"{{name}}","description":"{{description}}","executable":"{{executable}}"}""");
        var path = Path.Combine(directory, executable);
        File.WriteAllText(path, script);
        File.SetUnixFileMode(path, (UnixFileMode)0b111_101_101);
        EditManifest(name, modules => modules.Add(new JsonObject
        {
            ["name"] = name, ["version"] = "1.0.0", ["installedAt"] = DateTime.UtcNow, ["sha256"] = null
        }));
    }

    /// <summary>Takes away what <see cref="InstallModule"/> put in: the module's folder and its manifest entry.</summary>
    public static void RemoveModule(string name)
    {
        Directory.Delete(Path.Combine(Modules, name), true);
        EditManifest(name, _ => { });
    }

    /// <summary>Runs a program to its end: its exit code, output and error.</summary>
    public static (int ExitCode, string Output, string Error) Run(string program, params string[] args)
    {
        var start = new ProcessStartInfo(program) { RedirectStandardOutput = true, RedirectStandardError = true };
        foreach (var arg in args) start.ArgumentList.Add(arg);
        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEnd();
        process.WaitForExit();
        return (process.ExitCode, output.Result, error);
    }

    public static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>Waits until <paramref name="process"/> (<paramref name="name"/>) takes connections on 127.0.0.1:<paramref name="port"/>, for <paramref name="seconds"/> at most.</summary>
    public static void WaitForPort(Process process, string name, int port, int seconds = 10)
    {
        for (var waited = 0; waited < seconds * 1000; waited += 100)
        {
            Assert.False(process.HasExited, $"{name} exited at start");
            try
            {
                using var client = new TcpClient();
                client.Connect(IPAddress.Loopback, port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }
        Assert.Fail($"{name} did not listen on 127.0.0.1:{port}");
    }

    public static string RepositoryRoot()
    {
        var directory = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(directory.FullName, "WelteLio.sln"))) directory = directory.Parent!;
        return directory.FullName;
    }

    /// <summary>Adds to or edits the modules in the shared manifest, leaving out any earlier entry of <paramref name="name"/>.</summary>
    private static void EditManifest(string name, Action<JsonArray> edit)
    {
        var manifest = File.Exists(Manifest)
            ? JsonNode.Parse(File.ReadAllText(Manifest))!.AsObject()
            : new JsonObject { ["version"] = "1.0", ["modules"] = new JsonArray() };
        var modules = manifest["modules"]!.AsArray();
        foreach (var earlier in modules.Where(m => (string?)m?["name"] == name).ToList()) modules.Remove(earlier);
        edit(modules);
        manifest["updatedAt"] = DateTime.UtcNow;
        File.WriteAllText(Manifest, manifest.ToJsonString());
    }
}
