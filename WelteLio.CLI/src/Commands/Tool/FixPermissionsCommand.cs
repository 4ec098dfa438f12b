/*
 * Resets ownership and modes under a fixed list of directories by running shell commands through
 * /bin/bash. For each directory that exists, it chowns recursively to the weltelio user and group,
 * sets subdirectories to 755 and files to 644, or 755 for module files. It then sets one
 * certificate key to 640 and its certificate to 644. RunCommand logs a failed command as a
 * warning, and the remaining steps still run.
 */
using System.Diagnostics;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Tool;

public class FixPermissionsCommand : BaseCommand
{
    /// <summary>
    /// /etc/weltelio is handled recursively, so its certs subdirectory gets the same steps again as
    /// its own entry.
    /// </summary>
    private static readonly string[] Directories = [
            "/etc/weltelio",
            "/etc/weltelio/certs",
            "/var/lib/weltelio"
        ];

    private const string WeltelioUser = "weltelio";
    private const string WeltelioGroup = "weltelio";

    public FixPermissionsCommand() : base("fix-permissions", "Fix ownership and permissions on WelteLio directories")
    {
    }

    protected override async Task ExecuteAsync()
    {
        LogMessage.AsInfo("Fixing permissions for WelteLio directories...");

        foreach (var dir in Directories)
        {
            // A missing directory is skipped with a warning rather than created.
            if (!Directory.Exists(dir))
            {
                LogMessage.AsWarning($"Directory {dir} does not exist, skipping.");
                continue;
            }

            try
            {
                LogMessage.AsInfo($"Setting permissions for {dir}...");

                // Set ownership recursively
                RunCommand($"chown -R {WeltelioUser}:{WeltelioGroup} \"{dir}\"", $"chown for {dir}");

                // Directories should be group-executable
                RunCommand($"find \"{dir}\" -type d -exec chmod 755 {{}} \\;", $"chmod dirs for {dir}");

                // For modules directory, ensure executables have permissions
                // Files under /modules/ should be executable
                if (dir.Contains("/modules/") || dir == "/var/lib/weltelio/modules")
                {
                    RunCommand($"find \"{dir}\" -type f -exec chmod 755 {{}} \\;", $"chmod files for {dir}");
                }
                else
                {
                    // Order matters: every file first gets 644, then files under a modules
                    // subdirectory are raised back to 755.
                    RunCommand($"find \"{dir}\" -type f -exec chmod 644 {{}} \\;", $"chmod files for {dir}");
                    var modulesDir = Path.Combine(dir, "modules");
                    if (Directory.Exists(modulesDir))
                    {
                        RunCommand($"find \"{modulesDir}\" -type f -exec chmod 755 {{}} \\;", $"chmod files for {modulesDir}");
                    }
                }

                // Certificate keys - readable by owner and group
                var certsDir = Path.GetFileName(dir) == "certs" ? dir : Path.Combine(dir, "certs");
                var keyFile = Path.Combine(certsDir, "mcp.bellemex.example", "mcp.bellemex.example.key");
                if (File.Exists(keyFile))
                {
                    // Runs after the blanket 644, which would otherwise leave the key readable by
                    // everyone.
                    RunCommand($"chmod 640 \"{keyFile}\"", "chmod cert key");
                }

                var certFile = Path.Combine(certsDir, "mcp.bellemex.example", "mcp.bellemex.example.crt");
                if (File.Exists(certFile))
                {
                    RunCommand($"chmod 644 \"{certFile}\"", "chmod cert");
                }

                LogMessage.AsSuccess($"Permissions fixed for {dir}");
            }
            catch (Exception ex)
            {
                // RunCommand catches its own exceptions, so only the other steps in the block
                // reach here; the loop then moves on to the next directory.
                LogMessage.AsError($"Failed to fix permissions for {dir}: {ex.Message}");
            }
        }

        LogMessage.AsSuccess("Permission fix complete.");
    }

    /// <summary>
    /// Wraps the command in bash -c "..." and reports failure only as a warning, so callers
    /// continue either way.
    /// </summary>
    private void RunCommand(string command, string description)
    {
        try
        {
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "/bin/bash",
                Arguments = $"-c \"{command}\"",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true
            });

            // stderr is read asynchronously while stdout is drained synchronously, so neither pipe
            // can fill and block the child before WaitForExit returns.
            var errorTask = process?.StandardError.ReadToEndAsync();
            process?.StandardOutput.ReadToEnd();
            process?.WaitForExit();

            // stderr is logged only on failure; a successful run discards its output.
            if (process?.ExitCode != 0)
            {
                var error = errorTask?.Result;
                if (!string.IsNullOrEmpty(error))
                {
                    LogMessage.AsWarning($"{description}: {error.Trim()}");
                }
            }
        }
        catch (Exception ex)
        {
            LogMessage.AsWarning($"{description}: {ex.Message}");
        }
    }
}
