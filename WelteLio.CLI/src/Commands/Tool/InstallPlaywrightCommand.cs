/*
 * Installs, on Debian or Ubuntu hosts, the native shared libraries that a bundled Chromium build
 * links against. ExecuteAsync checks three preconditions in turn (Linux, apt-get at its standard
 * path, root) and stops at the first one that fails with a UserErrorException. It then runs
 * apt-get update followed by apt-get install through RunStreamingAsync. RunStreamingAsync relays
 * the tool's output live and returns its exit code. A non-zero code throws a SystemErrorException,
 * so the install step never runs after a failed update.
 */
using System.Diagnostics;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;

namespace WelteLio.CLI.Commands.Tool
{
    public class InstallPlaywrightCommand : BaseCommand
    {
        // The Chromium browser is NOT installed here - Gateway installs its own
        // Playwright-compatible Chromium build automatically the first time it
        // starts. What IS needed is the set of native shared libraries that the
        // bundled Chromium build dynamically links against, which a fresh Linux
        // install without a desktop environment is usually missing.
        private static readonly string[] AptPackages =
        [
            "libnss3",
            "libnspr4",
            "libatk1.0-0",
            "libatk-bridge2.0-0",
            "libcups2",
            "libdrm2",
            "libxkbcommon0",
            "libxcomposite1",
            "libxdamage1",
            "libxfixes3",
            "libxrandr2",
            "libgbm1",
            "libasound2"
        ];

        public InstallPlaywrightCommand()
            : base("install-playwright", "Install the shared libraries Playwright-based modules (e.g. Gateway) need to render pages")
        {
        }

        protected override async Task ExecuteAsync()
        {
            if (!OperatingSystem.IsLinux())
            {
                throw new UserErrorException("install-playwright only supports Linux hosts.", null);
            }

            // Only this fixed path is checked, while RunStreamingAsync later launches plain
            // "apt-get" and so relies on the process search path.
            if (!File.Exists("/usr/bin/apt-get"))
            {
                throw new UserErrorException("apt-get was not found - install-playwright only supports Debian/Ubuntu hosts. On other distributions, install Chromium and its shared libraries manually (see the Gateway README).", null);
            }

            // On Unix this is true for root, which apt-get needs to lock its database and write
            // system files.
            if (!Environment.IsPrivilegedProcess)
            {
                throw new UserErrorException("install-playwright must be run as root (it installs system packages via apt).", null);
            }

            LogMessage.AsInfo("Updating apt package lists...");
            // Refreshing the lists first lets the install resolve current package versions.
            int updateExit = await RunStreamingAsync("apt-get", "update");
            if (updateExit != 0)
            {
                throw new SystemErrorException($"apt-get update failed with exit code {updateExit}.", null);
            }

            LogMessage.AsInfo($"Installing required shared libraries: {string.Join(", ", AptPackages)}");
            // All package names go into one space-separated argument string, and -y answers apt's
            // confirmation prompt so the child does not stop to wait for input.
            int installExit = await RunStreamingAsync("apt-get", $"install -y {string.Join(' ', AptPackages)}");
            if (installExit != 0)
            {
                throw new SystemErrorException($"apt-get install failed with exit code {installExit}.", null);
            }

            LogMessage.AsSuccess("Shared libraries installed.");
            LogMessage.AsInfo("Chromium itself is not installed here - Gateway installs its own Playwright-compatible Chromium build automatically the first time it starts. Start/restart the Gateway service to trigger it.");
        }

        /// <summary>
        /// Runs one child process to completion, echoing its stdout and stderr line by line, and
        /// returns its exit code.
        /// </summary>
        private static async Task<int> RunStreamingAsync(string fileName, string arguments)
        {
            var startInfo = new ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            };
            // Set only on this child's environment, it stops debconf from asking configuration
            // questions during package setup.
            startInfo.Environment["DEBIAN_FRONTEND"] = "noninteractive";

            using var process = new Process { StartInfo = startInfo, EnableRaisingEvents = true };
            // A null Data marks the end of the stream, so it is skipped rather than printed as an
            // empty line.
            process.OutputDataReceived += (_, e) => { if (e.Data != null) Console.WriteLine(e.Data); };
            process.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            process.Start();
            // Reading both pipes asynchronously after Start keeps either pipe from filling up and
            // blocking the child.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            await process.WaitForExitAsync();
            // ExitCode is read only after the process has exited.
            return process.ExitCode;
        }
    }
}
