/*
 * Shows a service's journal by running journalctl for the systemd unit that the service layer maps
 * the given name to. The name, follow flag and line count come from the argument and options; the
 * unit name, suffixed ".service", goes with -n and optionally -f to a child process that shares
 * this console. Failures are only logged, never rethrown, so a missing journalctl, a non-zero exit
 * or any other exception still ends the command without an error.
 */
using Bellemex.Toolbox.Logging;
using System.ComponentModel;
using System.Diagnostics;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
 
namespace WelteLio.CLI.Commands.Services;
 
public class GetLogsCommand : BaseCommand
{
    public GetLogsCommand() : base("logs", "Get service logs")
    {
        Add(new ServiceArgument());
        Add(new FollowOption());
        Add(new LinesOption());
    }
 
    protected override async Task ExecuteAsync()
    {
        string name = GetValue<string, ServiceArgument>();
        bool follow = GetValue<bool, FollowOption>();
        int lines = GetValue<int, LinesOption>();
 
        IServiceService serviceService = GetRequiredService<IServiceService>();
        string systemdServiceName = serviceService.GetSystemdServiceName(name);
        
        // Passed as a list, so each argument reaches journalctl unsplit and no shell is involved.
        List<string> journalctlArgs = ["-u", $"{systemdServiceName}.service", "--no-pager", "-n", $"{lines}"];
        if (follow)
        {
            journalctlArgs.Add("-f");
        }
        
        try
        {
            // Output is not redirected, so journalctl writes straight to this console, which makes
            // -f stream live until interrupted.
            ProcessStartInfo startInfo = new ProcessStartInfo("journalctl", journalctlArgs)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };
            
            using Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            
            // With -f this waits until journalctl itself ends.
            await process.WaitForExitAsync();
            
            if (process.ExitCode != 0)
            {
                LogMessage.AsError($"journalctl exited with code {process.ExitCode}");
            }
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 2)
        {
            LogMessage.AsError($"journalctl not found. Cannot get service logs.");
        }
        catch (Exception ex)
        {
            LogMessage.AsError($"Error: {ex.Message}");
        }
    }
}
