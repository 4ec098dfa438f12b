/*
 * Decides whether a shell command's first word, after any leading "sudo" tokens, names a program
 * in a fixed case-insensitive set, and exposes that set. Both public checks split the input into
 * tokens and hand them to IsAllowedParts, differing only in how they split.
 */
namespace WelteLio.Shared.Models.Shell
{
    public static class CommandWhitelist
    {
        private static readonly List<string> LinuxCommands = new()
        {
            "ls", "cd", "pwd", "mkdir", "rm", "cp", "mv", "touch", "find",
            "cat", "less", "more", "head", "tail", "grep", "sed", "awk",
            "echo", "tee", "uname", "df", "free", "top", "htop", "ps",
            "whoami", "date", "uptime", "chmod", "chown", "sudo",
            "ping", "curl", "wget", "netstat", "ss", "ifconfig", "ip",
            "nslookup", "dig", "kill", "pkill", "bg", "fg", "jobs",
            "apt", "yum", "dnf", "pacman", "tar", "gzip", "gunzip",
            "zip", "unzip", "sort", "uniq", "cut", "tr",
            "journalctl", "dmesg", "iostat", "vmstat", "man", "history",
            "alias", "export", "cron", "tmux", "screen", "git", "docker", "podman",
            "systemctl", "stackmgr", "kubectl", "ufw", "jq", "yq",
            "openssl", "dotnet", "msbuild", "nuget"
        };

        /// <summary>
        /// Lookups ignore case, so "LS" or "Git" count as allowed.
        /// </summary>
        private static readonly HashSet<string> AllowedCommands = new(LinuxCommands, StringComparer.OrdinalIgnoreCase);

        public static bool IsAllowed(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return false;

            // Splits on single spaces only, so "ls\t-l" stays one token and is rejected, unlike in
            // IsCommandLineAllowed.
            return IsAllowedParts(command.Trim().Split(' '));
        }

        private static bool IsAllowedParts(string[] parts)
        {
            var i = 0;
            // Skips every leading "sudo", so "sudo sudo git" checks "git"; input of only "sudo"
            // tokens ends past the array and returns false.
            while (i < parts.Length && string.Equals(parts[i], "sudo", StringComparison.OrdinalIgnoreCase))
                i++;
            return i < parts.Length && AllowedCommands.Contains(parts[i]);
        }

        public static IReadOnlyList<string> GetWhitelist()
        {
            // Returns a read-only wrapper over the list in its declared order.
            return LinuxCommands.AsReadOnly();
        }

        public static bool IsCommandLineAllowed(string commandLine)
        {
            if (string.IsNullOrWhiteSpace(commandLine))
                return false;

            var parts = commandLine.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return false;

            return IsAllowedParts(parts);
        }
    }
}
