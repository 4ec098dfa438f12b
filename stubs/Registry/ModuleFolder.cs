// Stand-in Registry: the modules of its data folder, read anew on every call.
//   <data>/<module>/<version>/<architecture>.tar.gz   one archive per runtime identifier
//                                                      (linux-x64, linux-arm64...), or any.tar.gz
//                                                      for every architecture
//   <data>/<module>/<version>/release.json            the signed release manifest (none: unsigned)
// A version with a hyphen (1.1.0-beta.1) is a pre-release.
using System.Security.Cryptography;
using WelteLio.Shared.Models.Registry;

namespace WelteLio.Stubs.Registry;

public sealed class ModuleFolder(string root)
{
    /// <summary>The archive name for an archive without an architecture.</summary>
    public const string Generic = "any";
    public const string SignatureFile = "release.json";
    private const string Extension = ".tar.gz";

    /// <summary>Every module with at least one archive, its versions oldest first.</summary>
    public List<ModuleInfo> List() =>
        Modules().Select(Read).Where(m => m.Versions.Count > 0).ToList();

    public ModuleInfo? Find(string module) =>
        ModuleDirectory(module) is { } directory && Read(directory) is { Versions.Count: > 0 } info ? info : null;

    public ModuleVersionInfo? Find(string module, string version) =>
        VersionDirectory(module, version) is { } directory && ReadVersion(directory) is { Artifacts.Count: > 0 } info ? info : null;

    public string? Signature(string module, string version) =>
        VersionDirectory(module, version) is { } directory && File.Exists(Path.Combine(directory.FullName, SignatureFile))
            ? Path.Combine(directory.FullName, SignatureFile)
            : null;

    /// <summary>The archive for this architecture; without one, the archive for any.</summary>
    public string? Archive(string module, string version, string? architecture) =>
        VersionDirectory(module, version) is { } directory
            ? Archives(directory).FirstOrDefault(a => a.Architecture == (string.IsNullOrEmpty(architecture) ? null : architecture)).File?.FullName
            : null;

    /// <summary>A version folder's archives, with their architecture (null for any).</summary>
    public static IEnumerable<(string? Architecture, FileInfo File)> Archives(DirectoryInfo version) =>
        version.EnumerateFiles("*" + Extension)
            .OrderBy(f => f.Name, StringComparer.Ordinal)
            .Select(f => (ArchitectureOf(f), f));

    private static string? ArchitectureOf(FileInfo archive) =>
        archive.Name[..^Extension.Length] is var name && name == Generic ? null : name;

    public static string Sha256(FileInfo file)
    {
        using var stream = file.OpenRead();
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }

    private static ModuleInfo Read(DirectoryInfo module) => new()
    {
        Name = module.Name,
        Versions = module.EnumerateDirectories()
            .Select(ReadVersion)
            .Where(v => v.Artifacts.Count > 0)
            .OrderBy(v => v.Version, ModuleVersionComparer.Instance)
            .ToList(),
    };

    private static ModuleVersionInfo ReadVersion(DirectoryInfo version) => new()
    {
        Version = version.Name,
        IsPrerelease = version.Name.Split('+')[0].Contains('-'),
        Artifacts = Archives(version)
            .Select(a => new ModuleArtifact { Architecture = a.Architecture, Sha256Hash = Sha256(a.File) })
            .ToList(),
    };

    // Names are matched against what the folder holds, so a request never builds a path itself.
    private IEnumerable<DirectoryInfo> Modules() =>
        Directory.Exists(root)
            ? new DirectoryInfo(root).EnumerateDirectories().OrderBy(d => d.Name, StringComparer.Ordinal)
            : [];

    private DirectoryInfo? ModuleDirectory(string module) =>
        Modules().FirstOrDefault(d => string.Equals(d.Name, module, StringComparison.OrdinalIgnoreCase));

    private DirectoryInfo? VersionDirectory(string module, string version) =>
        ModuleDirectory(module)?.EnumerateDirectories().FirstOrDefault(d => d.Name == version);
}
