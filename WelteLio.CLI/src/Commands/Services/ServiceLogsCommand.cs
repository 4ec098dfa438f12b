using System.Diagnostics;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Options;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Services;

/// <summary>
/// Command to show a service's logs.
/// </summary>
public class ServiceLogsCommand : BaseCommand
{
    /// <summary>
    /// Creates a new instance of the <see cref="ServiceLogsCommand"/> class.
    /// </summary>
    public ServiceLogsCommand() : base("logs", "Show a service's logs")
    {
        Add(new ServiceArgument());
        Add(new FollowOption());
        Add(new LinesOption());
    }

    /// <inheritdoc/>
    protected override async Task ExecuteAsync()
    {
        var serviceName = GetValue<string, ServiceArgument>();
        var follow = GetValue<bool, FollowOption>();
        var lines = GetValue<int, LinesOption>();

        var serviceService = GetRequiredService<IServiceService>();
        var systemdServiceName = serviceService.GetSystemdServiceName(serviceName);

        // The unit name always gets the ".service" suffix, so the value from GetSystemdServiceName
        // must be the bare unit name.
        var journalctlArguments = new List<string> { "-u", $"{systemdServiceName}.service", "--no-pager", "-n", lines.ToString() };
        if (follow)
        {
            journalctlArguments.Add("-f");
        }

        try
        {
            // Output is not redirected: journalctl writes straight to the operator's terminal, and
            // follow mode streams without this process holding anything in memory.
            var processInfo = new ProcessStartInfo
            {
                FileName = "journalctl",
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // ArgumentList passes each value as its own argument, so a service name with spaces or
            // quotes is never split or interpreted by a shell.
            foreach (var argument in journalctlArguments)
            {
                processInfo.ArgumentList.Add(argument);
            }

            using var process = new Process { StartInfo = processInfo };

            // Follow mode can take hours: reading output here would buffer it until the pipe filled up.
            ProcessRunner.Trace(processInfo);
            process.Start();

            // -f runs until the operator stops it: no time limit.
            await process.WaitForExitAsync(CancellationToken.None);

            // A non-zero exit is reported but not thrown, so the command itself still completes
            // normally.
            if (process.ExitCode != 0)
            {
                LogMessage.AsError($"journalctl exited with code {process.ExitCode}");
            }
        }
        catch (FileNotFoundException)
        {
            LogMessage.AsError("journalctl not found. Cannot get service logs.");
        }
        catch (Exception ex)
        {
            LogMessage.AsError($"Error: {ex.Message}");
        }
    }
}
