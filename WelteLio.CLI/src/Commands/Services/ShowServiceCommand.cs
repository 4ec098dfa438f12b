using System.Diagnostics;
using WelteLio.CLI.Arguments;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// Command to show a service's status.
/// </summary>
public class ShowServiceCommand : BaseCommand
{
    /// <summary>
    /// Creates a new instance of the <see cref="ShowServiceCommand"/> class.
    /// </summary>
    public ShowServiceCommand() : base("show", "Show a service's status")
    {
        Add(new ServiceArgument());
    }

    /// <inheritdoc/>
    protected override async Task ExecuteAsync()
    {
        var serviceName = GetValue<string, ServiceArgument>();
        var serviceService = GetRequiredService<IServiceService>();
        var systemdServiceName = serviceService.GetSystemdServiceName(serviceName);

        try
        {
            // Both streams are redirected so the status text can be routed through LogMessage
            // instead of the terminal.
            var processInfo = new ProcessStartInfo
            {
                FileName = "systemctl",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            processInfo.ArgumentList.Add("status");
            processInfo.ArgumentList.Add($"{systemdServiceName}.service");

            using var process = new Process { StartInfo = processInfo };
            ProcessRunner.Trace(processInfo);
            process.Start();
            // Both pipes are read while systemctl runs, so a status larger than the pipe buffer
            // can't keep it blocked on write.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();

            string output = await outputTask;
            string error = await errorTask;

            // systemctl status exits 3 for a unit that exists but is stopped, with its status on
            // stdout; a unit that doesn't exist leaves stdout empty and its message on stderr.
            if (process.ExitCode == 0 || process.ExitCode == 3 && !string.IsNullOrWhiteSpace(output))
            {
                LogMessage.AsInfo(output);
            }
            else
            {
                LogMessage.AsError($"Error getting service status: {error.Trim()}");
            }
        }
        catch (FileNotFoundException)
        {
            LogMessage.AsError("systemctl not found. Cannot get service status.");
        }
        catch (Exception ex)
        {
            LogMessage.AsError($"Error: {ex.Message}");
        }
    }
}
