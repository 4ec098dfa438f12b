/*
 * Updates the globally installed CLI tool by running dotnet tool update -g weltelio.cli. On
 * success it logs any output; on failure it logs stderr and exits the process with the child's
 * exit code.
 */
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Update;

public class CliCommand : BaseCommand
{
    public CliCommand() : base("cli", "Update the WelteLio CLI tool")
    {
    }

    protected override async Task ExecuteAsync()
    {
        var dotnetRoot = Environment.GetEnvironmentVariable("DOTNET_ROOT");
        // With DOTNET_ROOT=/usr/share/dotnet this gives /usr/share/dotnet/dotnet; when the
        // variable is unset or empty, dotnet is looked up on the PATH.
        var dotnetPath = string.IsNullOrEmpty(dotnetRoot) ? "dotnet" : Path.Combine(dotnetRoot, "dotnet");

        LogMessage.AsInfo("Updating WelteLio CLI...");

        // ProcessRunner reads both streams while the child runs, so a full pipe buffer cannot
        // stall it before it exits.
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
            Environment.Exit(result.ExitCode);
        }
    }
}
