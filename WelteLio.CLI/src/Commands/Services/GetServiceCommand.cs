using Bellemex.Toolbox.Logging;
using System.ComponentModel;
using System.Diagnostics;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Services;
 
namespace WelteLio.CLI.Commands.Services;
 
public class GetServiceCommand : BaseCommand
{
    public GetServiceCommand() : base("service", "Get service status")
    {
        Add(new ServiceArgument());
    }
 
    protected override async Task ExecuteAsync()
    {
        string name = GetValue<string, ServiceArgument>();
        
        IServiceService serviceService = GetRequiredService<IServiceService>();
        string systemdServiceName = serviceService.GetSystemdServiceName(name);
        
        try
        {
            // Both streams are redirected so the status output is shown whenever systemctl prints
            // one, and stderr otherwise.
            ProcessStartInfo startInfo = new ProcessStartInfo("systemctl", new[] { "status", $"{systemdServiceName}.service" })
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            
            using Process process = new Process();
            process.StartInfo = startInfo;
            process.Start();
            
            // The streams are read while systemctl runs, so output larger than the pipe buffer
            // can't leave it waiting to write.
            var outputTask = process.StandardOutput.ReadToEndAsync();
            var errorTask = process.StandardError.ReadToEndAsync();
            await process.WaitForExitAsync();
            
            string output = await outputTask;
            string error = await errorTask;
            
            // systemctl status exits non-zero for a stopped or failed unit too, so its status
            // output is still shown in those states.
            if (process.ExitCode == 0 || !string.IsNullOrWhiteSpace(output))
            {
                LogMessage.AsInfo(output);
            }
            else
            {
                LogMessage.AsError($"Error getting service status: {error.Trim()}");
            }
        }
        catch (Win32Exception ex) when (ex.NativeErrorCode == 2)
        {
            LogMessage.AsError($"systemctl not found. Cannot get service status.");
        }
        catch (Exception ex)
        {
            LogMessage.AsError($"Error: {ex.Message}");
        }
    }
}
