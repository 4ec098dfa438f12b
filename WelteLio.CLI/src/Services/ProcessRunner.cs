using System.Diagnostics;
using System.Runtime.InteropServices;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Services;

/// <summary>
/// Raw result captured from running an external process.
/// </summary>
public record ProcessResult(int ExitCode, string StandardOutput, string StandardError)
{
    /// <summary>
    /// True when the process exited with code 0.
    /// </summary>
    public bool Success => ExitCode == 0;
}

/// <summary>
/// Utility service for running external processes (apt, systemctl, etc.)
/// Captures exit code, stdout, and stderr.
/// </summary>
public static class ProcessRunner
{
    /// <summary>
    /// When set, each child process's command line is traced to stderr before it runs.
    /// The CLI sets this from its global <c>--verbose</c> option.
    /// </summary>
    public static bool Verbose { get; set; }

    /// <summary>
    /// Runs a process, waits for exit, and returns the captured result.
    /// </summary>
    /// <param name="fileName">The executable to run (e.g. "apt-get")</param>
    /// <param name="arguments">Space-separated arguments</param>
    /// <param name="environment">Optional environment variables to set for the child process (added to the inherited environment)</param>
    /// <param name="cancellationToken">Cancellation token to abort the process</param>
    /// <returns>ProcessResult with exit code and captured streams</returns>
    public static async Task<ProcessResult> RunAsync(
        string fileName,
        string arguments,
        IReadOnlyDictionary<string, string>? environment = null,
        CancellationToken cancellationToken = default)
    {
        var startInfo = BuildStartInfo(fileName, arguments, environment);

        using var process = Process.Start(startInfo)
            ?? throw new InvalidOperationException($"Failed to start '{fileName} {arguments}'");

        // Both streams are read at the same time, before waiting for exit, so a child that fills
        // one pipe can't deadlock.
        var stdOutTask = process.StandardOutput.ReadToEndAsync(cancellationToken);
        var stdErrTask = process.StandardError.ReadToEndAsync(cancellationToken);

        await process.WaitForExitAsync(cancellationToken);

        var exitCode = process.ExitCode;
        // The reads are awaited after exit so the output written just before exit is still
        // captured.
        var stdOut = await stdOutTask;
        var stdErr = await stdErrTask;

        return new ProcessResult(exitCode, stdOut, stdErr);
    }

    /// <summary>
    /// Runs a process and streams its stdout and stderr to the given callbacks live as it
    /// runs, while still waiting for it to exit and returning only the exit code.
    /// </summary>
    /// <remarks>
    /// Use this when the child process produces long-running, incremental output the
    /// operator should see as it happens - a multi-second <c>dotnet publish</c>, an LLM
    /// generation, a model download. <see cref="RunAsync"/> buffers everything and
    /// returns only at exit; this method deliberately does neither, so nothing of the
    /// child's output is returned or buffered here, and therefore nothing can leak into
    /// the CLI's own machine-readable stdout. The CLI still decides what to do with the
    /// exit code.
    /// </remarks>
    /// <param name="fileName">The executable to run (e.g. "dotnet")</param>
    /// <param name="arguments">Space-separated arguments</param>
    /// <param name="onOutput">Called once per line the process writes to stdout, without the trailing newline; may be null</param>
    /// <param name="onError">Called once per line the process writes to stderr, without the trailing newline; may be null</param>
    /// <param name="environment">Optional environment variables to set for the child process (added to the inherited environment)</param>
    /// <param name="cancellationToken">Cancellation token to abort the process</param>
    /// <returns>The process's exit code</returns>
    public static async Task<int> RunStreamingAsync(
        string fileName,
        string arguments,
        Action<string>? onOutput = null,
        Action<string>? onError = null,
        IReadOnlyDictionary<string, string>? environment = null,
        CancellationToken cancellationToken = default)
    {
        var startInfo = BuildStartInfo(fileName, arguments, environment);

        using var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };

        // Handlers are attached before Start so no early lines are missed.
        process.OutputDataReceived += (_, e) =>
        {
            // Carriage returns are stripped so CRLF output and progress lines reach callbacks as
            // plain text.
            if (e.Data != null) onOutput?.Invoke(e.Data.Replace("\r", ""));
        };
        process.ErrorDataReceived += (_, e) =>
        {
            if (e.Data != null) onError?.Invoke(e.Data.Replace("\r", ""));
        };

        process.Start();
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        // Cancelling stops the wait but does not kill the child process.
        await process.WaitForExitAsync(cancellationToken);
        return process.ExitCode;
    }

    /// <summary>
    /// Writes the command line about to run to stderr - only in verbose mode. Reconstructed
    /// (not exact: an argument with spaces in it can't be told apart once joined), but exact
    /// for what troubleshooting cares about: which tool ran with which flags.
    /// </summary>
    public static void Trace(ProcessStartInfo info)
    {
        if (!Verbose)
        {
            return;
        }

        // ArgumentList takes precedence because, when it has entries, it is what the process
        // receives.
        var command = info.ArgumentList.Count > 0
            ? string.Join(' ', info.ArgumentList)
            : info.Arguments;
        Console.Error.WriteLine($"$ {info.FileName} {command}");
    }

    private static ProcessStartInfo BuildStartInfo(
        string fileName,
        string arguments,
        IReadOnlyDictionary<string, string>? environment)
    {
        var startInfo = new ProcessStartInfo
        {
            FileName = fileName,
            Arguments = arguments,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        if (environment != null)
        {
            foreach (var kv in environment)
            {
                // Entries overwrite inherited variables of the same name.
                startInfo.Environment[kv.Key] = kv.Value;
            }
        }

        // Every process built here is traced, so callers of RunAsync and RunStreamingAsync don't
        // trace it themselves.
        Trace(startInfo);
        return startInfo;
    }
}
