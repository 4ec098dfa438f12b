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

        // ProcessRunner reads both streams while the process runs, so a large output can't fill a
        // pipe buffer and stall the wait.
        var result = await WelteLio.CLI.Services.ProcessRunner.RunAsync(dotnetPath, "tool update -g weltelio.cli");
        var output = result.StandardOutput;
        var error = result.StandardError;

        if (result.ExitCode == 0)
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
            Environment.Exit(result.ExitCode);
        }
    }
}
