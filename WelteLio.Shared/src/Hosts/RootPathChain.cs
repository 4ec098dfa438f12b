using System.Text.RegularExpressions;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// What the permission check and the security doctor know about a path's chain from the root directory
/// down.
/// </summary>
/// <remarks>
/// stat(1) on the path alone says nothing about its parents: /opt/tool/bin/run can be root:root 755
/// while /opt/tool belongs to a service user, who can then replace what root runs. The chain walk
/// resolves symlinks itself, because stat(1) without -L describes the link, not what it points at.
/// Bounded at 40 links (the Linux ELOOP limit).
/// </remarks>
public static class RootPathChain
{
    /// <summary>
    /// Counting stops past 40 link hops per path, so a symlink loop ends the walk with a finding
    /// instead of running forever.
    /// </summary>
    private const int MaxLinks = 40;

    /// <summary>Is the unit's process one whose data is only for root (User= missing, root or 0)?</summary>
    public static bool RunsAsRoot(string unitText)
    {
        // The last User= line wins, as systemd reads repeated assignments; "User=" with nothing
        // after it counts as root.
        var user = System.Text.RegularExpressions.Regex.Matches(
            unitText, @"^User=[ \t]*(\S*)[ \t]*\r?$", System.Text.RegularExpressions.RegexOptions.Multiline)
            .LastOrDefault()?.Groups[1].Value;
        // Anything other than empty, "root" or "0" counts as a non-root user, including a numeric
        // uid such as "1000".
        return string.IsNullOrEmpty(user) || user == "root" || user == "0";
    }

    /// <summary>The absolute paths a unit names in a program directive — in order, each one once.</summary>
    /// <remarks>The program of each directive in <see cref="ProgramKeys"/> (its optional `-`, `@`, `:`,
    /// `+` and `!` prefixes dropped, only its first word kept), and WorkingDirectory= (its optional `-`
    /// prefix dropped).</remarks>
    public static IReadOnlyList<string> Paths(string unitText)
    {
        var paths = new List<string>();
        foreach (var raw in unitText.Replace("\r", "").Split('\n'))
        {
            var line = raw.Trim();
            var split = line.IndexOf('=');
            // Lines without '=' (section headers, blanks) and lines starting with '=' carry no
            // directive.
            if (split <= 0) continue;
            var key = line[..split].Trim();
            var value = line[(split + 1)..].Trim();
            if (ProgramKeys.Contains(key))
            {
                // "-/usr/bin/x" and "!!/usr/bin/x" both give "/usr/bin/x"; every leading prefix
                // character is dropped, in any order.
                value = value.TrimStart('-', '@', ':', '+', '!');
                value = value.Split(' ', 2)[0]; // command lines (ExecStartPre= and friends): the program is the first word
            }
            else if (key == "WorkingDirectory") value = value.TrimStart('-');
            else continue;
            // Relative programs and duplicates are skipped, so a program named by ExecStart and
            // ExecStop is walked once.
            if (value.StartsWith('/') && !paths.Contains(value)) paths.Add(value);
        }
        return paths;
    }

    /// <summary>Why a path can be written or traversed without root's consent — null when it's fine.
    /// <c>stat</c> is told one absolute path and answers its owner's uid, its mode and, for a symlink,
    /// its target — or null when it doesn't exist.</summary>
    public static async Task<string?> ProblemAsync(string path, Func<string, Task<PathEntry?>> stat)
    {
        // Parts normalises the path first, so "/opt/./tool/../bin" is walked as opt, bin.
        var pending = new Queue<string>(Parts(path));
        var current = "/";
        // the root directory itself is the first thing everything else descends from: it is checked
        // before the walk asks about the path's parts
        var root = await stat("/");
        // A missing root directory is not a finding; only a non-root or group- or other-writable
        // "/" is.
        if (root != null && Problem("/", root) is { } rootProblem) return rootProblem;
        var links = 0;
        while (pending.Count > 0)
        {
            var part = pending.Dequeue();
            var next = current == "/" ? "/" + part : current + "/" + part;
            var entry = await stat(next);
            // A missing part ends the walk with no finding: nothing exists further down to
            // replace.
            if (entry == null) return null;
            // A symlink owned by someone else is reported before its target is followed, because
            // its owner could repoint it.
            if (entry.Uid != 0) return $"{next} belongs to uid {entry.Uid}";
            if (entry.LinkTarget is { } target)
            {
                if (++links > MaxLinks) return $"{path}: more than {MaxLinks} links on the way";
                // A relative target is resolved against the directory holding the link, e.g.
                // "../lib" from /opt/bin gives /opt/lib.
                var resolved = Path.GetFullPath(target.StartsWith('/') ? target : Path.Combine(current, target));
                // The resolved target's parts go ahead of what is still pending and the walk
                // restarts at "/", so the target's parents are checked too.
                pending = new Queue<string>(Parts(resolved).Concat(pending));
                current = "/";
            }
            else if (Problem(next, entry) is { } problem) return problem;
            else current = next;
        }
        return null;
    }

    private static string? Problem(string path, PathEntry entry)
    {
        if (entry.Uid == 0)
        {
            // Only group and other write bits matter; 0755 passes, while 0775 and 0757 are
            // reported.
            return (entry.Mode & (UnixFileMode.GroupWrite | UnixFileMode.OtherWrite)) == 0
                ? null
                : $"{path} is writable by its group or others ({Octal(entry.Mode)})";
        }
        return $"{path} belongs to uid {entry.Uid}";
    }

    private static IEnumerable<string> Parts(string path)
        => Path.GetFullPath(path).Split('/', StringSplitOptions.RemoveEmptyEntries);

    /// <summary>
    /// Only the low 12 bits are kept and padded to four digits: rwxr-xr-x prints as "0755", setuid
    /// plus 755 as "4755".
    /// </summary>
    public static string Octal(UnixFileMode mode) => Convert.ToString((int)mode & 0xFFF, 8).PadLeft(4, '0');

    /// <summary>
    /// Every deviation from what the units demand, one string per path and what stands in the way
    /// (plan/Plan-root-owned-data.md). <paramref name="units"/> are the unit files, name and content.
    /// </summary>
    /// <remarks>
    /// Takes the units as text; only units that run as root are checked.
    /// </remarks>
    public static async Task<IReadOnlyList<string>> DeviationsAsync(
        IEnumerable<(string Unit, string Text)> units, Func<string, Task<PathEntry?>> stat)
    {
        var deviations = new List<string>();
        foreach (var (unit, text) in units)
        {
            if (!RunsAsRoot(text)) continue;
            foreach (var path in Paths(text))
            {
                if (await ProblemAsync(path, stat) is { } problem)
                {
                    deviations.Add(
                        $"{unit} runs {path} as root, and {problem} - weltelio host harden --apply (plan/Plan-root-owned-data.md)");
                }
            }
        }
        return deviations;
    }

    /// <summary>
    /// The same walk, stat(1)-backed: what the security doctor runs on a host.
    /// </summary>
    /// <remarks>
    /// Reads the weltelio-*.service units in <paramref name="unitDirectory"/>, in ordinal order.
    /// </remarks>
    public static async Task<IReadOnlyList<string>> HostDeviationsAsync(
        string unitDirectory = "/etc/systemd/system")
    {
        if (!Directory.Exists(unitDirectory)) return Array.Empty<string>();
        var units = new List<(string, string)>();
        foreach (var path in Directory.GetFiles(unitDirectory, "weltelio-*.service").Order(StringComparer.Ordinal))
            units.Add((Path.GetFileName(path), await File.ReadAllTextAsync(path)));
        var seen = new Dictionary<string, PathEntry?>(StringComparer.Ordinal);
        // each path's walk asks after the directories in common with the paths already asked about:
        // every path is stat()ed once
        return await DeviationsAsync(units, async path => seen.TryGetValue(path, out var known)
            ? known
            : seen[path] = await StatAsync(path));
    }

    /// <summary>What /usr/bin/stat says about a path: owner uid and permission bits in one call
    /// (<c>stat -c "%u %a" -- &lt;path&gt;</c>), plus the link target stat(1)'s -L would have followed.
    /// null when the path doesn't exist.</summary>
    public static async Task<PathEntry?> StatAsync(string path)
    {
        // A failed stat, for example on a path that doesn't exist, gives null, which the walk
        // takes as the end of the chain.
        var result = await HostProcess.RunAsync("stat", $"-c \"%u %a\" -- \"{path}\"", null, TimeSpan.FromSeconds(30));
        return result.Success ? Parse(result.StandardOutput, new FileInfo(path).LinkTarget) : null;
    }

    /// <summary>Parses <c>stat -c "%u %a"</c>'s output. Null when it isn't that.</summary>
    public static PathEntry? Parse(string statOutput, string? linkTarget)
    {
        var fields = statOutput.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // "0 755" gives uid 0 and mode 0755; fewer than two fields or a non-numeric uid means the
        // output isn't stat's.
        if (fields.Length < 2 || !int.TryParse(fields[0], out var uid)) return null;
        // A mode that isn't octal, such as "8", throws FormatException and becomes null.
        try { return new PathEntry(uid, (UnixFileMode)Convert.ToInt32(fields[1], 8), linkTarget); }
        catch (FormatException) { return null; }
    }

    /// <summary>Directives whose value is a program's command line: its first word is the path to check.</summary>
    private static readonly string[] ProgramKeys =
    [
        "ExecStart", "ExecStartPre", "ExecStartPost",
        "ExecCondition", "ExecReload", "ExecStop", "ExecStopPost",
    ];
}

/// <summary>One path from the root directory down: who owns it and what it and nothing else say.</summary>
public sealed record PathEntry(int Uid, UnixFileMode Mode, string? LinkTarget = null);
