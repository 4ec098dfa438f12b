using System.Security.Cryptography;
using System.Text.Json;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// The frozen set of files a module came out of a release with: the file <c>bellemex install</c> writes into every module's directory.
/// </summary>
/// <remarks>
/// A file under no set is unverifiable rather than wrong: a module directory without the file contributes no findings.
/// </remarks>
public static class ModuleFileHashes
{
    /// <summary>The file's name in a module's directory.</summary>
    public const string FileName = ".weltelio-files.json";

    /// <summary>Every file under the directory, relative paths with '/' separators, hashed with SHA-256; the file's own name isn't one of them.</summary>
    /// <remarks>A symbolic link isn't followed - telling what one points at isn't this check's business.</remarks>
    public static SortedDictionary<string, string> Compute(string moduleDirectory)
    {
        // Ordinal comparison keeps the order, and so the written file, the same whatever the
        // culture; with a culture-aware sort two hosts could write one set in different orders.
        var hashes = new SortedDictionary<string, string>(StringComparer.Ordinal);
        Visit(new DirectoryInfo(moduleDirectory), "");
        return hashes;

        void Visit(DirectoryInfo directory, string relative)
        {
            foreach (var info in directory.EnumerateFileSystemInfos())
            {
                // A link to a directory is skipped as well, so a link pointing back up the tree
                // can't make the walk recurse without end.
                if (info.LinkTarget != null) continue;
                string path = relative.Length == 0 ? info.Name : relative + "/" + info.Name;
                if (info is DirectoryInfo sub) { Visit(sub, path); continue; }
                // The set's own file is excluded only at the top level, since its path has no '/';
                // a file of that name in a subdirectory is still hashed.
                if (path == FileName) continue;
                using var stream = File.OpenRead(info.FullName);
                // Lower-case hex, for example "9f86…" for 64 characters; Differences compares
                // ignoring case, so a set written in upper case still matches.
                hashes[path] = Convert.ToHexStringLower(SHA256.HashData(stream));
            }
        }
    }

    /// <summary>Writes a file set into the directory.</summary>
    public static void Write(string moduleDirectory, IReadOnlyDictionary<string, string> hashes) =>
        File.WriteAllText(Path.Combine(moduleDirectory, FileName), JsonSerializer.Serialize(hashes, Json));

    /// <summary>The file set in the directory, or null when there is none or it doesn't read.</summary>
    public static Dictionary<string, string>? Read(string moduleDirectory)
    {
        string path = Path.Combine(moduleDirectory, FileName);
        if (!File.Exists(path)) return null;
        // A file holding only "null" deserializes to null and is treated like no set at all. An
        // I/O error is not caught here and reaches the caller.
        try { return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(path)); }
        catch (JsonException) { return null; }
    }

    /// <summary>What differs from the installed set: paths that are gone, that changed, or that appeared, in that order.</summary>
    public static IReadOnlyList<string> Differences(
        IReadOnlyDictionary<string, string> installed, IReadOnlyDictionary<string, string> now)
    {
        var differences = new List<string>();
        // Installed paths are ordered first, so the "missing" and "changed" lines come out in a
        // stable order whatever order the JSON was read in.
        foreach (var (path, hash) in installed.OrderBy(e => e.Key, StringComparer.Ordinal))
        {
            if (!now.TryGetValue(path, out string? current)) differences.Add("missing: " + path);
            else if (!string.Equals(current, hash, StringComparison.OrdinalIgnoreCase)) differences.Add("changed: " + path);
        }
        // Added paths come last and are sorted on their own; "first" in Deviations is therefore a
        // missing or changed path whenever there is one.
        differences.AddRange(now.Keys.Where(path => !installed.ContainsKey(path)).Order(StringComparer.Ordinal).Select(path => "added: " + path));
        return differences;
    }

    /// <summary>How a module directory differs from the file set <c>bellemex install</c> left in it, one line per difference.</summary>
    /// <remarks>
    /// Only files under a set are judged; a module without one contributes nothing. A module that is itself a symbolic link
    /// is reported as such and not followed.
    /// </remarks>
    public static IReadOnlyList<string> Deviations(string modulesPath)
    {
        var deviations = new List<string>();
        if (!Directory.Exists(modulesPath)) return deviations;

        foreach (string module in Directory.GetDirectories(modulesPath).Order(StringComparer.Ordinal))
        {
            string name = Path.GetFileName(module);
            // This is checked before Read, so a linked module is never read or hashed through its
            // link, even if a set sits where it points.
            if (new DirectoryInfo(module).LinkTarget != null)
            {
                deviations.Add($"module {name} is a symbolic link: {module}");
                continue;
            }

            Dictionary<string, string>? installed = Read(module);
            // A set that is absent or doesn't parse is not a finding: the module is unverifiable
            // rather than deviating.
            if (installed == null) continue;

            IReadOnlyList<string> differences = Differences(installed, Compute(module));
            // One line per module keeps the status output short; with 3 differences it reads "3
            // file(s) differ … (first: missing: x)".
            if (differences.Count > 0)
                deviations.Add($"module {name}: {differences.Count} file(s) differ from what was installed (first: {differences[0]})");
        }
        return deviations;
    }

    private static readonly JsonSerializerOptions Json = new() { WriteIndented = true };
}
