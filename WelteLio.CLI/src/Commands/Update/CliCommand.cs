using System.Diagnostics;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Update;

public class CliCommand : BaseCommand
{
    public CliCommand() : base("cli", "Update the WelteLio CLI tool")
    {
    }

    protected override async Task ExecuteAsync()
    {
        // DOTNET_ROOT wins over PATH so the update uses the same runtime install the tool was
        // installed under.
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
        process.Start();
        // Both streams are read while the child runs so a full pipe buffer cannot stall it
        // before it exits.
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
            // The tool's exit code is passed on so scripts see the failure.
            Environment.Exit(process.ExitCode);
        }
    }
}
