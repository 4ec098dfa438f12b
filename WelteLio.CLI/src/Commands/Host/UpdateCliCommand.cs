using System.Diagnostics;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Host;

/// <summary>
/// Updates the WelteLio CLI to the latest released version.
/// </summary>
public class UpdateCliCommand : BaseCommand
{
    public UpdateCliCommand() : base("update-cli", "Update the WelteLio CLI on this host")
    {
    }

    protected override async Task ExecuteAsync()
    {
        // When DOTNET_ROOT is unset or empty, "dotnet" is resolved from PATH; otherwise the dotnet
        // executable under that root is run.
        var dotnetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT");
        var dotnetPath = string.IsNullOrEmpty(dotnetRoot) ? "dotnet" : Path.Combine(dotnetRoot, "dotnet");

        LogMessage.AsInfo("Updating WelteLio CLI...");

        var startInfo = new ProcessStartInfo
        {
            FileName = dotnetPath,
            Arguments = "tool update -g weltelio.cli",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };

        using var process = new Process();
        process.StartInfo = startInfo;
        WelteLio.CLI.Services.ProcessRunner.Trace(startInfo);

        // Both streams are redirected, so they are read while the process runs to keep a large
        // output from filling a pipe buffer and stalling the wait.
        process.Start();
        var outputTask = process.StandardOutput.ReadToEndAsync();
        var errorTask = process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync();

        var output = await outputTask;
        var error = await errorTask;

        if (process.ExitCode == 0)
        {
            LogMessage.AsSuccess("CLI updated successfully!");
            if (!string.IsNullOrEmpty(output.Trim()))
            {
                LogMessage.AsInfo(output.Trim());
            }
        }
        else
        {
            LogMessage.AsError($"Failed to update CLI: {error.Trim()}");
            // A failed update ends the CLI with the tool's own exit code, so scripts see the same
            // failure status.
            Environment.Exit(process.ExitCode);
        }
    }
}
