using System.Diagnostics;

namespace WelteLio.Tests;

/// <summary>Runs the built <c>weltelio</c> program as a user would, with its own home folder.</summary>
public sealed class Cli : IDisposable
{
    public string Home { get; } = Directory.CreateTempSubdirectory("weltelio-home-").FullName;

    /// <summary>The folder the program runs in; the test's own when unset.</summary>
    public string? WorkingDirectory { get; set; }

    /// <summary>Environment variables each run gets besides <c>HOME</c>.</summary>
    public Dictionary<string, string> Variables { get; } = new();

    public (int ExitCode, string Output, string Error) Run(params string[] args)
    {
        using var process = Start(args);
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(60_000))
        {
            process.Kill(true);
            throw new TimeoutException("weltelio " + string.Join(' ', args) + " did not end");
        }
        return (process.ExitCode, output.Result, error.Result);
    }

    /// <summary>Starts <c>weltelio</c> without waiting for it; its output and error are redirected.</summary>
    public Process Start(params string[] args)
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
        foreach (var (name, value) in Variables) start.Environment[name] = value;
        if (WorkingDirectory is not null) start.WorkingDirectory = WorkingDirectory;

        var process = Process.Start(start)!;
        process.StandardInput.Close();
        return process;
    }

    public void Dispose() => Directory.Delete(Home, true);
}
