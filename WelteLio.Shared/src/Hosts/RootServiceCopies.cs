using System.Text.Json;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// The root-owned copies a privileged service runs from
/// (plan/Plan-root-owned-data.md).
/// </summary>
/// <remarks>
/// A module's build output can sit where the unit's User= can write; a privileged service runs from
/// a copy under /usr/local/libexec/weltelio instead, and its unit is retargeted at that copy.
/// Service names are letters, digits, '.', '_' and '-': a copy's directory is named after one,
/// so what isn't one never names one.
/// </remarks>
public static class RootServiceCopies
{
    public const string LibexecDirectory = "/usr/local/libexec/weltelio";

    /// <summary>The root-owned copy a service runs from: a directory at /usr/local/libexec/weltelio.</summary>
    public static string CopyDirectory(string serviceName, string libexec = LibexecDirectory)
    {
        // Rejecting anything else keeps separators and ".." out of the name, so the copy can't
        // land outside libexec.
        if (!IsPlainName(serviceName))
            throw new ArgumentException(
                $"'{serviceName}' is no service name a copy can be named by (letters, digits, '.', '_', '-').",
                nameof(serviceName));
        return Path.Combine(libexec, serviceName);
    }

    /// <summary>Letters, digits, '.', '_' and '-' — and not '.' or '..', which name a directory's place
    /// rather than one of its entries: /usr/local/libexec/weltelio/.. is /usr/local/libexec.</summary>
    private static bool IsPlainName(string name)
        => name.Length > 0 && name is not (".." or ".")
            && name.All(c => char.IsAsciiLetterOrDigit(c) || c is '-' or '.' or '_');

    /// <summary>
    /// A copy of the module directory's build output, swapped into place whole, with no file
    /// writable by its group or others.
    /// </summary>
    /// <remarks>
    /// The copy is written to target.new first (symlinks are not copied) and checked against the
    /// file hashes the module directory records: a mismatch removes it and throws, a module without
    /// recorded hashes is copied unchecked with a warning. The old copy is then moved to target.old,
    /// target.new is moved into its place, and target.old is removed.
    /// </remarks>
    public static void Copy(string moduleDirectory, string target, Action<string>? warn = null)
    {
        var parent = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(target))!;
        Directory.CreateDirectory(parent);
        // Only the shared libexec directory gets its mode forced; a parent elsewhere keeps the
        // mode it has.
        if (!OperatingSystem.IsWindows() && parent == LibexecDirectory)
            File.SetUnixFileMode(parent, DirectoryMode); // the module directory's own modes

        var staging = target + ".new";
        var spare = target + ".old";
        // Leftovers from an interrupted earlier run are removed, so neither staging nor the swap
        // fails on an existing directory.
        foreach (var path in new[] { staging, spare })
            if (Directory.Exists(path)) Directory.Delete(path, true);

        CopyTree(new DirectoryInfo(moduleDirectory), staging);
        if (ModuleFileHashes.Read(moduleDirectory) is { } hashes)
        {
            var unmatched = ModuleFileHashes.Differences(hashes, ModuleFileHashes.Compute(staging));
            if (unmatched.Count > 0)
            {
                // A mismatched copy is removed before throwing, so nothing unverified stays beside
                // the target.
                Directory.Delete(staging, true);
                throw new System.IO.InvalidDataException(
                    $"{moduleDirectory} differs from what was installed ({unmatched.Count} file(s), first: {unmatched[0]}): not copied to {target} - weltelio module update {Path.GetFileName(moduleDirectory)}");
            }
        }
        else
        {
            // files the updater never wrote — a copy of a module installed before hashes existed
            // (ModuleFileHashes): installed with nothing to compare against, said aloud rather than
            // treated as a match or refused
            warn?.Invoke(
                $"{moduleDirectory} has no .weltelio-files.json (installed before there was one): copied to {target} " +
                "unchecked - weltelio module update writes it");
        }

        // The old copy is moved aside rather than deleted first, so a target is missing only
        // between the two moves.
        if (Directory.Exists(target)) Directory.Move(target, spare);
        Directory.Move(staging, target);
        if (Directory.Exists(spare)) Directory.Delete(spare, true);
    }

    /// <summary>Is there a copy and is it the build output, file for file?</summary>
    public static bool IsCurrent(string moduleDirectory, string copy)
        => Directory.Exists(copy) && ModuleFileHashes.Differences(
                ModuleFileHashes.Compute(moduleDirectory), ModuleFileHashes.Compute(copy)).Count == 0;

    private static void CopyTree(DirectoryInfo source, string destination)
    {
        Directory.CreateDirectory(destination);
        // New directories get 0755 whatever the source's modes, so nobody but the owner can add
        // files to the copy.
        if (!OperatingSystem.IsWindows()) File.SetUnixFileMode(destination, DirectoryMode);
        foreach (var entry in source.EnumerateFileSystemInfos())
        {
            // Symlinks are skipped, so nothing in the copy can point back to a place the service
            // user can write.
            if (entry.LinkTarget is not null) continue; // links are not copied
            var path = Path.Combine(destination, entry.Name);
            if (entry is DirectoryInfo directory) CopyTree(directory, path);
            else
            {
                File.Copy(entry.FullName, path);
                if (!OperatingSystem.IsWindows())
                    File.SetUnixFileMode(path, File.GetUnixFileMode(entry.FullName) & NoGroupOrOtherWrite);
            }
        }
    }

    /// <summary>rwxr-xr-x: the mode of the copy's directories.</summary>
    private const UnixFileMode DirectoryMode =
        UnixFileMode.OtherExecute | UnixFileMode.OtherRead | UnixFileMode.GroupExecute | UnixFileMode.GroupRead |
        UnixFileMode.UserExecute | UnixFileMode.UserWrite | UnixFileMode.UserRead;

    private const UnixFileMode NoGroupOrOtherWrite = ~(UnixFileMode.GroupWrite | UnixFileMode.OtherWrite);

    /// <summary>The service's executable, named in its weltelio.module.json: the program the generated
    /// unit starts and Retarget re-points.</summary>
    public static string? ExecutableOf(string moduleDirectory)
    {
        var manifest = Path.Combine(moduleDirectory, "weltelio.module.json");
        if (!File.Exists(manifest)) return null;
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllText(manifest));
            // A missing, non-string, empty or rooted "executable" gives null, like an unreadable
            // manifest: the program is always a path inside the copy.
            return document.RootElement.TryGetProperty("executable", out var element) &&
                   element.GetString() is { Length: > 0 } executable && !Path.IsPathRooted(executable)
                ? executable
                : null;
        }
        catch (JsonException) { return null; }
    }

    /// <summary>
    /// The unit text with its ExecStart and WorkingDirectory pointed at the copy, line by line: the
    /// first ExecStart= rebased onto the copy when it starts <paramref name="executable"/> by an
    /// absolute path (its arguments kept), the working directory replaced or inserted, and the
    /// X-WelteLio-Module= marker added. null when that ExecStart doesn't start that executable —
    /// the unit doesn't run this module and is left alone.
    /// </summary>
    public static string? Retarget(string unitText, string module, string copyDirectory, string executable)
    {
        var lines = unitText.Replace("\r", "").Split('\n').ToList();
        // Only the first ExecStart= line at the very start of a line is rebased; indented or later
        // ones are kept as they are.
        var index = lines.FindIndex(l => l.StartsWith("ExecStart=", StringComparison.Ordinal));
        if (index < 0) return null;
        var value = lines[index][10..];
        var program = value.Split(' ', 2)[0];
        // Matching is by file name only, so "/opt/x/bin/run" matches an executable "bin/run".
        if (!program.StartsWith('/') || Path.GetFileName(program) != Path.GetFileName(executable)) return null;
        // The arguments after the program are kept unchanged: "/a/run --port 80" becomes
        // "<copy>/<executable> --port 80".
        lines[index] = "ExecStart=" + Path.Combine(copyDirectory, executable) + value[program.Length..];

        var wd = lines.FindIndex(l => l.StartsWith("WorkingDirectory=", StringComparison.Ordinal));
        if (wd >= 0) lines[wd] = "WorkingDirectory=" + copyDirectory;
        else lines.Insert(index, "WorkingDirectory=" + copyDirectory);

        if (!lines.Any(l => l.StartsWith("X-WelteLio-Module=", StringComparison.Ordinal)))
        {
            var unitSection = lines.FindIndex(l => l.Trim() == "[Unit]");
            // The marker is written once; a unit without a [Unit] section gets one prepended.
            if (unitSection >= 0) lines.Insert(unitSection + 1, "X-WelteLio-Module=" + module);
            else lines.InsertRange(0, ["[Unit]", "X-WelteLio-Module=" + module, ""]);
        }

        return string.Join('\n', lines);
    }

    /// <summary>
    /// Every privileged unit's copy kept where it belongs: copied from its module directory when
    /// missing or different from the build output, and its unit repointed at the copy. daemon-reload
    /// is run when a unit changed; restarts are the caller's. Returns the units whose copy or unit
    /// changed.
    /// </summary>
    public static async Task<IReadOnlyList<string>> RefreshAllAsync(
        Action<string> warn, string? module = null,
        string modulesPath = "/var/lib/weltelio/modules", string libexec = LibexecDirectory)
    {
        var refreshed = new List<string>();
        var unitsChanged = false;
        var units = await WelteLioUnits.ListAsync();

        foreach (var unit in units.Where(u => u.Privileged && u.Module is not null))
        {
            if (module is not null &&
                !string.Equals(unit.Module, module, System.StringComparison.OrdinalIgnoreCase)) continue;
            var moduleDirectory = Path.Combine(modulesPath, unit.Module!);
            var executable = ExecutableOf(moduleDirectory);
            if (executable is null)
            {
                warn($"{unit.SystemdName}: no executable in {moduleDirectory}/weltelio.module.json - it still runs as it did.");
                continue;
            }
            // This throws on a unit name that isn't a plain name, outside the try, and ends the
            // whole refresh.
            var directory = CopyDirectory(unit.Name, libexec);
            try
            {
                var copied = !IsCurrent(moduleDirectory, directory);
                if (copied) Copy(moduleDirectory, directory, warn);

                var unitPath = Path.Combine("/etc/systemd/system", unit.SystemdName + ".service");
                var original = await File.ReadAllTextAsync(unitPath);
                var updated = Retarget(original, unit.Module!, directory, executable);
                if (updated is null)
                {
                    warn($"{unit.SystemdName}: its ExecStart doesn't start {executable} - left as it is; it doesn't run from {directory}.");
                    continue;
                }
                // Comparing against the LF form keeps a CRLF-only difference from counting as a
                // change and rewriting the unit.
                var unitChanged = updated != original.Replace("\r", ""); // the retargeter writes LF lines
                if (unitChanged)
                {
                    await File.WriteAllTextAsync(unitPath, updated);
                    unitsChanged = true;
                }
                // the unit is named even when nothing in it changed but the copy (it still runs the
                // refreshed directory)
                if (copied | unitChanged) refreshed.Add(unit.Name);
            }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or InvalidDataException)
            {
                // an unwritable copy is a warning: the unit keeps running its previous copy
                warn($"{unit.SystemdName}: its copy could not be refreshed - {exception.Message}");
            }
        }

        // daemon-reload runs only once, after all units, and only if a unit file was actually
        // written.
        if (unitsChanged) await HostProcess.RunAsync("systemctl", "daemon-reload");
        return refreshed;
    }

    /// <summary>Removes a service's copy.</summary>
    public static void Remove(string serviceName, string libexec = LibexecDirectory)
    {
        // This check returns quietly where CopyDirectory would throw, so removing a service with
        // an odd name is a no-op.
        if (!IsPlainName(serviceName)) return; // no token built from a path: the copy can't be named
        var directory = CopyDirectory(serviceName, libexec);
        if (Directory.Exists(directory)) Directory.Delete(directory, true);
    }
}
