/*
 * Updates the globally installed weltelio.cli tool by running "dotnet tool update -g weltelio.cli"
 * as a hidden child process and capturing both of its output streams. A zero exit code logs
 * success and any trimmed output. Any other exit code logs the trimmed error text and ends the CLI
 * with the child's exit code.
 */
using System.Diagnostics;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Command to update the WelteLio CLI tool to the latest version.
/// </summary>
public class UpdateCliCommand : BaseCommand
{
    public UpdateCliCommand() : base("update-cli", "Update the WelteLio CLI tool")
    {
    }

    protected override async Task ExecuteAsync()
    {
        var dotnetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT");
        // When DOTNET_ROOT is set, the dotnet executable inside that folder is used; otherwise
        // "dotnet" is resolved through the system PATH.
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

        process.Start();
        // Both streams are read concurrently before waiting for exit, so neither pipe buffer can
        // fill and stall the child process.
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
            // Environment.Exit ends the CLI at once with the child's code, so calling scripts see
            // the same failure status.
            Environment.Exit(process.ExitCode);
        }
    }
}
