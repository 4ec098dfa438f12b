using System.Text.RegularExpressions;

namespace WelteLio.Shared.Models.Shell
{
    public static class CommandBlacklist
    {
        private static readonly List<Regex> DestructivePatterns = new()
        {
            // rm -rf on root or critical system directories
            new Regex(@"\brm\s+(-\S+\s+)*-[a-zA-Z]*[rR][a-zA-Z]*\s+(-\S+\s+)*(/\S*|/\s*$)"),      // rm -rf / or any absolute path
            new Regex(@"\brm\s+-rf\s+/etc"),               // rm -rf /etc
            new Regex(@"\brm\s+-rf\s+/usr"),               // rm -rf /usr
            new Regex(@"\brm\s+-rf\s+/var"),               // rm -rf /var
            new Regex(@"\brm\s+-rf\s+/home"),              // rm -rf /home
            new Regex(@"\brm\s+-rf\s+/opt"),               // rm -rf /opt
            new Regex(@"\brm\s+-rf\s+/boot"),              // rm -rf /boot
            new Regex(@"\brm\s+-rf\s+/bin"),               // rm -rf /bin
            new Regex(@"\brm\s+-rf\s+/sbin"),              // rm -rf /sbin
            new Regex(@"\brm\s+-rf\s+/lib"),               // rm -rf /lib
            new Regex(@"\brm\s+-rf\s+/lib64"),             // rm -rf /lib64
            new Regex(@"\brm\s+-rf\s+--no-preserve-root"), // rm -rf --no-preserve-root
            new Regex(@"\brm\s+-rf\s+/\*"),                // rm -rf /*
            new Regex(@"\brm\s+-r\s+(/\S*|/\s*$)"),       // rm -r / or any absolute path
            new Regex(@"\brm\s+-r\s+/etc"),                // rm -r /etc
            new Regex(@"\brm\s+-r\s+/usr"),                // rm -r /usr
            new Regex(@"\brm\s+-r\s+/var"),                // rm -r /var
            new Regex(@"\brm\s+-r\s+/home"),               // rm -r /home
            new Regex(@"\brm\s+-r\s+/opt"),                // rm -r /opt
            new Regex(@"\brm\s+-r\s+/boot"),               // rm -r /boot
            new Regex(@"\brm\s+-(rf|r)\s+~(/|\s*$)"),      // rm -rf ~ or rm -r ~/...
            new Regex(@"\brm\s+-(rf|r)\s+\.(/|\s*$)"),     // rm -rf . or rm -r ./...
            
            // chmod/chown on critical directories
            new Regex(@"\bchmod\s+-R\s+777\s+(/\S*|/\s*$)"), // chmod -R 777 / or /etc etc
            new Regex(@"\bchmod\s+-R\s+777\s+/etc"),       // chmod -R 777 /etc
            new Regex(@"\bchmod\s+-R\s+777\s+/usr"),       // chmod -R 777 /usr
            new Regex(@"\bchmod\s+-R\s+777\s+/var"),       // chmod -R 777 /var
            new Regex(@"\bchmod\s+-R\s+777\s+/home"),      // chmod -R 777 /home
            new Regex(@"\bchmod\s+-R\s+777\s+/opt"),       // chmod -R 777 /opt
            new Regex(@"\bchmod\s+-R\s+777\s+/boot"),      // chmod -R 777 /boot
            new Regex(@"\bchmod\s+-R\s+000\s+(/\S*|/\s*$)"), // chmod -R 000 / or /etc etc
            new Regex(@"\bchmod\s+-R\s+000\s+/etc"),       // chmod -R 000 /etc
            new Regex(@"\bchmod\s+-R\s+000\s+/usr"),       // chmod -R 000 /usr
            new Regex(@"\bchmod\s+-R\s+000\s+/var"),       // chmod -R 000 /var
            new Regex(@"\bchmod\s+-R\s+000\s+/home"),      // chmod -R 000 /home
            new Regex(@"\bchmod\s+-R\s+000\s+/opt"),       // chmod -R 000 /opt
            new Regex(@"\bchmod\s+-R\s+000\s+/boot"),      // chmod -R 000 /boot
            new Regex(@"\bchown\s+-R\s+.+\s+/"),           // chown -R user:group /
            new Regex(@"\bchown\s+-R\s+nobody:nogroup\s+/"), // chown -R nobody:nogroup /
            
            // Destructive process operations
            new Regex(@"\bkill\s+-9\s+-1"),                // kill -9 -1
            new Regex(@"\bkill\s+-9\s+\d{5,}"),            // kill -9 with a PID of five or more digits
            new Regex(@"\bkill\s+-9\s+\d+"),               // kill -9 <pid>
            new Regex(@"\bpkill\s+-9"),                    // pkill -9
            new Regex(@"\bpkill\s+-9\s+-1"),               // pkill -9 -1
            new Regex(@"\bkillall\s+-9"),                  // killall -9
            new Regex(@":\(\)\s*\{\s*:\|:\&\s*\}\s*;\s*:"), // :(){ :|:& };:
            
            // Partition and filesystem operations
            new Regex(@"\bdd\s+if=.*of=\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),  // dd if=... of=/dev/sda (any drive)
            new Regex(@"\bdd\s+if=\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),        // dd if=/dev/sda (any drive)
            new Regex(@"\bfdisk\s+\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),         // fdisk /dev/sda (any drive)
            new Regex(@"\bparted\s+\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),        // parted /dev/sda (any drive)
            new Regex(@"\bmkfs\.\w+\s+\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),    // mkfs.ext4 /dev/sda1 (any drive)
            new Regex(@"\bmkfs\s+\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),         // mkfs /dev/sda (any drive)
            new Regex(@"\bshred\s+-vfz\s+-n\s+\d+\s+\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"), // shred -vfz -n 1 /dev/sda (any drive)
            new Regex(@"\bformat\s+\/dev\/(sd[a-z]|nvme|loop|xvd[a-z]|vd[a-z])"),         // format /dev/sda (any drive)
            
            // System service disruption
            new Regex(@"\bsystemctl\s+(stop|disable|kill)\s+sshd"),      // systemctl stop sshd
            new Regex(@"\bsystemctl\s+(stop|disable|kill)\s+ssh"),       // systemctl stop ssh
            new Regex(@"\bsystemctl\s+stop\s+NetworkManager"),          // systemctl stop NetworkManager
            new Regex(@"\bservice\s+(stop|disable|kill)\s+sshd"),        // service stop sshd
            new Regex(@"\bservice\s+(stop|disable|kill)\s+ssh"),         // service stop ssh
            new Regex(@"\bifconfig\s+\w+\s+down"),                       // ifconfig eth0 down
            new Regex(@"\bip\s+link\s+set\s+\w+\s+down"),               // ip link set eth0 down
            new Regex(@"\biptables\s+-F"),                               // iptables -F (flush all rules)
            
            // Dangerous package operations
            new Regex(@"\b(apt|yum|dnf)\s+(purge|remove)\s+(glibc|libc[0-9]*|libstdc\+\+|linux-image|linux-headers|kernel|systemd|openssl|libssl|passwd|shadow|pam|login|util-linux|coreutils|bash|dash|zsh|fish)"), // Removing critical system packages
            new Regex(@"\bapt\s+purge\s+--auto-remove"),                // apt purge --auto-remove (removes unneeded packages)
            new Regex(@"\bpacman\s+-Rns\s+\$\(pacman\s+-Qdtq\)"),      // pacman -Rns $(pacman -Qdtq) (removes orphaned packages)
            new Regex(@"\bpacman\s+-Rns\s+(glibc|linux|systemd|openssl)"), // pacman -Rns glibc (removing critical packages)
            new Regex(@"\bnpm\s+uninstall\s+-g\s+\S+"),                // npm uninstall -g ... (removing global packages)
            
            // Output redirection to system files
            new Regex(@">\s*/etc/"),                                   // > /etc/...
            new Regex(@">\s*/boot/"),                                  // > /boot/...
            new Regex(@">\s*/usr/"),                                   // > /usr/...
            new Regex(@">\s*/var/"),                                   // > /var/...
            new Regex(@">\s*/home/"),                                  // > /home/...
            new Regex(@">\s*/opt/"),                                   // > /opt/...
            new Regex(@">\s*/bin/"),                                   // > /bin/...
            new Regex(@">\s*/sbin/"),                                  // > /sbin/...
            new Regex(@">\s*/lib/"),                                   // > /lib/...
            new Regex(@">\s*/lib64/"),                                 // > /lib64/...
            new Regex(@"\becho\s+.*\s*>\s*/etc/"),                      // echo ... > /etc/...
            new Regex(@"\becho\s+.*\s*>\s*/boot/"),                     // echo ... > /boot/...
            new Regex(@"\becho\s+.*\s*>\s*/usr/"),                      // echo ... > /usr/...
            new Regex(@"\becho\s+.*\s*>\s*/var/"),                      // echo ... > /var/...
            new Regex(@"\becho\s+.*\s*>\s*/home/"),                     // echo ... > /home/...
            new Regex(@"\becho\s+.*\s*>\s*/opt/"),                      // echo ... > /opt/...
            
            // System configuration destruction
            new Regex(@"\becho\s+1\s*>\s*/proc/sys/kernel/panic"),     // echo 1 > /proc/sys/kernel/panic (kernel panic)
            new Regex(@"\bsync;?\s*echo\s+3\s*>\s*/proc/sys/vm/drop_caches"), // sync; echo 3 > /proc/sys/vm/drop_caches
            
            // User and group management (dangerous operations)
            new Regex(@"\buserdel\s+\b"),                                // userdel <username>
            new Regex(@"\bdeluser\s+\b"),                               // deluser <username>
            new Regex(@"\bpasswd\s+-d\s+\b"),                          // passwd -d <username> (delete password)
            
            // Cron job destruction
            new Regex(@"\bcrontab\s+-r"),                                // crontab -r (remove all cron jobs)
            
            // History manipulation
            new Regex(@"\bhistory\s+-c"),                                // history -c (clear command history)
            new Regex(@"\b:\s*>\s*\${HOME}/\.bashrc"),                 // : > ${HOME}/.bashrc (wipe bashrc)
            new Regex(@"\b:\s*>\s*\${HOME}/\.bash_profile"),            // : > ${HOME}/.bash_profile (wipe bash_profile)
            
            // Data destruction patterns
            new Regex(@"\bcat\s+/dev/urandom\s*>\s*/dev/(sd[a-z]|nvme|loop|xvd[a-z]|vda[a-z])"), // cat /dev/urandom > /dev/sda (overwrite any drive)
            new Regex(@"\bmv\s+/\s+/dev/null"),                         // mv / /dev/null (move root to nowhere)
            new Regex(@"\bln\s+-s\s+/dev/null\s+/etc/passwd"),         // ln -s /dev/null /etc/passwd (break authentication)
            
            // Script creation and modification in system or temp directories
            // Block script file creation/modification in protected directories (/etc, /usr, /var, /home, /opt, /boot, /tmp)
            // but allow in non-system directories (like project folders)
            new Regex(@">\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // > /etc/*.sh, > /tmp/*.sh, etc (protected dirs only)
            new Regex(@">\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // > /etc/*.bash, > /tmp/*.bash, etc (protected dirs only)
            new Regex(@">\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.zsh\b"), // > /etc/*.zsh, > /tmp/*.zsh, etc (protected dirs only)
            new Regex(@">\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.fish\b"), // > /etc/*.fish, > /tmp/*.fish, etc (protected dirs only)
            new Regex(@"\btee\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // tee /etc/*.sh, tee /tmp/*.sh, etc (protected dirs only)
            new Regex(@"\btee\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // tee /etc/*.bash, tee /tmp/*.bash, etc (protected dirs only)
            new Regex(@"\bcat\s+>\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // cat > /etc/*.sh, cat > /tmp/*.sh, etc (protected dirs only)
            new Regex(@"\bcat\s+>\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // cat > /etc/*.bash, cat > /tmp/*.bash, etc (protected dirs only)
            new Regex(@"\bchmod\s+\+x\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // chmod +x /etc/*.sh, chmod +x /tmp/*.sh, etc (protected dirs only)
            new Regex(@"\bchmod\s+\+x\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // chmod +x /etc/*.bash, chmod +x /tmp/*.bash, etc (protected dirs only)
            new Regex(@"\bchmod\s+755\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // chmod 755 /etc/*.sh, chmod 755 /tmp/*.sh, etc (protected dirs only)
            new Regex(@"\bchmod\s+755\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // chmod 755 /etc/*.bash, chmod 755 /tmp/*.bash, etc (protected dirs only)
            new Regex(@"\bchmod\s+u\+x\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // chmod u+x /etc/*.sh, chmod u+x /tmp/*.sh, etc (protected dirs only)
            new Regex(@"\bchmod\s+u\+x\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // chmod u+x /etc/*.bash, chmod u+x /tmp/*.bash, etc (protected dirs only)
            
            // Script creation via heredoc or echo in protected directories only (allow in non-system directories)
            new Regex(@"\bcat\s+>\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/\S+\s*<<"),   // cat > /etc/script <<, cat > /tmp/script <<, etc (protected dirs only)
            new Regex(@"\btee\s+(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/\S+\s*<<"),     // tee /etc/script <<, tee /tmp/script <<, etc (protected dirs only)
            new Regex(@"\becho\s+.*>\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.sh\b"), // echo ... > /etc/*.sh, echo ... > /tmp/*.sh, etc (protected dirs only)
            new Regex(@"\becho\s+.*>\s*(/etc|/usr|/var|/home|/opt|/boot|/tmp|/var/tmp)/.*\.bash\b"), // echo ... > /etc/*.bash, echo ... > /tmp/*.bash, etc (protected dirs only)
            
            // Command chaining patterns (multiple destructive commands)
            new Regex(@"\b(rm|mv|chmod|chown|kill|killall|pkill|dd|mkfs|fdisk|parted|shred|format)\s+.*[;|&]\s*(rm|mv|chmod|chown|kill|killall|pkill|dd|mkfs|fdisk|parted|shred|format)"), // rm -rf / && mv /etc /tmp
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\brm\s+-rf"),  // sh -c 'rm -rf /...' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\bkill\s+-9"), // bash -c 'kill -9 -1' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\bchmod\s+-R"), // sh -c 'chmod -R 777 / ...' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\bdd\s+if="),    // bash -c 'dd if=... of=/dev/sda' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\bmkfs"),        // sh -c 'mkfs.ext4 /dev/sda1' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\bfdisk"),       // bash -c 'fdisk /dev/sda' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*\bshred"),       // bash -c 'shred ...' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*>\s*/etc"),    // bash -c 'echo ... > /etc/...' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*>\s*/boot"),   // sh -c 'echo ... > /boot/...' (must have content)
            new Regex(@"\b(sh|bash|zsh|dash|fish)\s+-c\s+\S.*>\s*/usr")    // bash -c 'echo ... > /usr/...' (must have content)
        };

        public static bool IsDestructive(string command)
        {
            if (string.IsNullOrWhiteSpace(command))
                return false;

            return DestructivePatterns.Any(pattern => pattern.IsMatch(command));
        }

        public static IReadOnlyList<Regex> GetBlacklist()
        {
            return DestructivePatterns.AsReadOnly();
        }
    }
}
