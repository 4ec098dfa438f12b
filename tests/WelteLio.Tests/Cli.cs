using System.Diagnostics;

namespace WelteLio.Tests;

/// <summary>Runs the built <c>weltelio</c> program as a user would, with its own home folder.</summary>
public sealed class Cli : IDisposable
{
    public string Home { get; } = Directory.CreateTempSubdirectory("weltelio-home-").FullName;

    /// <summary>Variables the program gets besides HOME.</summary>
    public Dictionary<string, string> Environment { get; } = [];

    public (int ExitCode, string Output, string Error) Run(params string[] args)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
        };
        start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "weltelio.dll"));
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["HOME"] = Home;
        foreach (var (name, value) in Environment) start.Environment[name] = value;

        using var process = Process.Start(start)!;
        process.StandardInput.Close();
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(60_000))
        {
            process.Kill(true);
            throw new TimeoutException("weltelio " + string.Join(' ', args) + " did not end");
        }
        return (process.ExitCode, output.Result, error.Result);
    }

    public void Dispose() => Directory.Delete(Home, true);
}
