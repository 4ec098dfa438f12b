using System.Diagnostics;

namespace WelteLio.Shared.Hosts;

// The outcome of one process run: its output, read to the end, and the code
// it came back with. Success is an exit code of zero.
public sealed record HostProcessResult(int ExitCode, string StandardOutput, string StandardError)
{
    public bool Success => ExitCode == 0;
}

public static class HostProcess
{
    // The directories of executables a login shell's PATH holds, in its order.
    private static readonly string[] SearchPath =
    [
        "/usr/local/sbin", "/usr/local/bin", "/usr/sbin", "/usr/bin", "/sbin", "/bin"
    ];

    // A program's path: a name with a slash as it is, otherwise the first of
    // the search directories that holds it. When none does, the name itself,
    // so the start reports a missing program the usual way.
    public static string Resolve(string program) =>
        program.Contains('/') ? program :
        SearchPath
            .Select(directory => Path.Combine(directory, program))
            .FirstOrDefault(File.Exists)
        ?? program;

    // The environment that keeps apt and its hooks from asking anything: no
    // interactive frontend, and needrestart restarting services on its own.
    public static readonly IReadOnlyDictionary<string, string> Noninteractive = new Dictionary<string, string>
    {
        ["DEBIAN_FRONTEND"] = "noninteractive",
        ["NEEDRESTART_MODE"] = "a"
    };

    // Told each command line before it runs, set by the consuming program.
    public static Action<string>? Trace { get; set; }

    // The child's code and both streams, read to the end. The streams are read
    // WHILE it runs: a child whose stdout outruns the pipe parks in write(2)
    // and never exits, so reading after WaitForExit deadlocks on anything past
    // ~64 KiB. Past the timeout (30 minutes unless given), or on a cancelled
    // token, the process tree is killed and a TimeoutException thrown.
    public static Task<HostProcessResult> RunAsync(
        string program,
        string arguments,
        IReadOnlyDictionary<string, string>? environment = null,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
        => RunAsync(new ProcessStartInfo(Resolve(program), arguments), program, arguments,
            environment, timeout, cancellationToken);

    // Directly, with no shell between: the members of `arguments` ARE the
    // program's, each passed as one argument.
    public static Task<HostProcessResult> RunAsync(
        string program,
        IReadOnlyList<string> arguments,
        IReadOnlyDictionary<string, string>? environment = null,
        TimeSpan? timeout = null,
        CancellationToken cancellationToken = default)
    {
        // ArgumentList passes each member as one argument, with no quoting or splitting. The Trace
        // line joins them with spaces only for display.
        var info = new ProcessStartInfo(Resolve(program));
        foreach (var argument in arguments)
            info.ArgumentList.Add(argument);

        return RunAsync(info, program, string.Join(' ', arguments), environment, timeout, cancellationToken);
    }

    private static async Task<HostProcessResult> RunAsync(
        ProcessStartInfo info,
        string program,
        string arguments,
        IReadOnlyDictionary<string, string>? environment,
        TimeSpan? timeout,
        CancellationToken cancellationToken)
    {
        info.RedirectStandardOutput = true;
        info.RedirectStandardError = true;
        info.UseShellExecute = false;
        // These entries are added to the inherited environment and override only the names they
        // give.
        foreach (var (variable, value) in environment ?? new Dictionary<string, string>())
            info.Environment[variable] = value;

        Trace?.Invoke(program + " " + arguments);

        using var process = Process.Start(info) ?? throw new InvalidOperationException(program + " didn't start.");
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // One limit covers the whole run: the wait and both stream reads share the same token.
        limit.CancelAfter(timeout ?? TimeSpan.FromMinutes(30));

        // Both reads start before the wait. If the reads came after the exit, a child filling the
        // pipe would never exit.
        var output = process.StandardOutput.ReadToEndAsync(limit.Token);
        var error = process.StandardError.ReadToEndAsync(limit.Token);
        try
        {
            await process.WaitForExitAsync(limit.Token);
        }
        catch (OperationCanceledException)
        {
            // A cancelled caller token lands here too, so cancellation also surfaces as
            // TimeoutException and not OperationCanceledException.
            process.Kill(entireProcessTree: true);
            throw new TimeoutException($"{program} {arguments} didn't finish in time.");
        }

        return new HostProcessResult(process.ExitCode, await output, await error);
    }
}
