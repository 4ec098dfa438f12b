using System.Formats.Tar;
using System.IO.Compression;

namespace WelteLio.CLI.Services;

/// <summary>
/// Unpacking a module: with what <c>tar</c> is allowed to do.
/// </summary>
/// <remarks>
/// GNU <c>tar</c> extracted as root keeps the owners and permissions the
/// archive names, and an entry's name or link may point outside the
/// destination. <c>--no-same-owner</c> (the file is the extracting
/// user's) and <c>--no-same-permissions</c> keep an archive from shipping,
/// say, a setuid root binary. <c>Problems</c> checks what the options
/// don't settle - a name or link that points outside the module's folder -
/// beforehand, so nothing extracts only to be declared invalid afterwards.
/// </remarks>
public static class ModuleArchive
{
    /// <summary>The tar arguments that unpack with those rules.</summary>
    public static IReadOnlyList<string> ExtractArguments(string archivePath, string destinationDir) =>
        ["--no-same-owner", "--no-same-permissions", "-xzf", archivePath, "-C", destinationDir];

    /// <summary>
    /// A fixed Unix-style root for path arithmetic only; nothing is ever created there.
    /// </summary>
    private const string VirtualRoot = "/module-root";

    /// <summary>
    /// Throws when an entry could reach outside the module's folder or is
    /// not a file, a folder or a link.
    /// </summary>
    public static void Check(string archivePath)
    {
        // Only the first problem is reported; Problems still reads the whole archive.
        if (Problems(archivePath).FirstOrDefault() is { } problem)
            throw new InvalidDataException($"The module archive is refused: {problem}");
    }
    //// Reads every entry without writing anything; a damaged or non-tar
    //// archive ends as its own problem line.
    public static IReadOnlyList<string> Problems(string archivePath)
    {
        var problems = new List<string>();
        using (var file = File.OpenRead(archivePath))
        using (var gzip = new GZipStream(file, CompressionMode.Decompress))
        using (var tar = new TarReader(gzip))
        {
            try
            {
                // Entries whose check fails are collected and reading continues, so every bad
                // entry is listed.
                while (tar.GetNextEntry() is { } entry)
                {
                    if (EntryProblem(entry.Name, entry.EntryType, entry.LinkName) is { } problem)
                        problems.Add(problem);
                }
            }
            catch (Exception ex) when (ex is InvalidDataException or FormatException or EndOfStreamException)
            {
                //// What a damaged gzip or tar stream throws.
                problems.Add("it isn't a readable tar.gz");
            }
        }

        return problems;
    }

    /// <summary>
    /// What is wrong with one entry: null for a file, a folder or a link
    /// that stays within the module's folder; otherwise the reason.
    /// </summary>
    public static string? EntryProblem(string name, TarEntryType type, string linkName)
    {
        if (!StaysInside(name, out var fullName))
            return $"'{name}' lies outside the module's folder";

        switch (type)
        {
            //// V7 and contiguous files are regular files too.
            case TarEntryType.V7RegularFile:
            case TarEntryType.RegularFile:
            case TarEntryType.Directory:
            case TarEntryType.ContiguousFile:
                return null;
            case TarEntryType.SymbolicLink:
            {
                //// A relative target is resolved against the link's folder
                //// (the module's top folder for an entry there).
                var dir = fullName == VirtualRoot
                    ? ""
                    : Path.GetDirectoryName(fullName)!.Substring(VirtualRoot.Length).TrimStart('/');
                // ".." is allowed in link targets but the combined path has to stay within the
                // root after normalisation. For example "a/l" -> "../x" is fine, while "l" ->
                // "../x" is refused.
                if (string.IsNullOrEmpty(linkName) || linkName.StartsWith('/')
                    || !StaysInside(Path.Combine(dir, linkName), out _, allowDotDot: true))
                    return $"the link '{name}' points outside the module's folder ('{linkName}')";
                return null;
            }
            case TarEntryType.HardLink:
            {
                //// A hard link's target is named from the archive's top,
                //// like the entry itself.
                return !string.IsNullOrEmpty(linkName) && StaysInside(linkName, out _)
                    ? null
                    : $"the hard link '{name}' points outside the module's folder ('{linkName}')";
            }
            default:
                //// Devices, FIFOs and the like are refused.
                return $"'{name}' is a {type}, not a file, folder or link";
        }
    }

    //// Resolves the name below a virtual root, without touching the disk.
    private static bool StaysInside(string path, out string full, bool allowDotDot = false)
    {
        full = "";
        //// Absolute names, NUL and '..' (unless allowed) are refused.
        if (string.IsNullOrEmpty(path) || path.StartsWith('/') || path.StartsWith('\\')
            || path.Contains('\0')
            || (!allowDotDot && path.Split('/', '\\').Contains("..")))
            return false;

        // GetFullPath only collapses "." and ".." here and does not follow links on disk; the
        // trailing slash in the prefix keeps "/module-rootx" out.
        full = Path.GetFullPath(Path.Combine(VirtualRoot, path));
        //// The top folder itself counts as inside.
        return full == VirtualRoot || full.StartsWith("/module-root/", StringComparison.Ordinal);
    }
}
