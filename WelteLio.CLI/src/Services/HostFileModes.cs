using System.Collections.Generic;
using System.IO;
using System.Linq;
using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Services;

/// <summary>
/// Decides what each host path's Unix file mode should be. Directories stay traversable and the owner keeps read, write
/// and execute on them. Secret files, and everything under the config root that isn't public material, are readable by
/// the owner alone. Bulk content under the data root keeps its mode minus group and world write.
/// </summary>
public static class HostFileModes
{
    /// <summary>Which of them a path is relative to.</summary>
    public enum Root
    {
        /// <summary>
        /// The config root - settings, signing keys, TLS material, vaults, tokens: files in here are the owner's alone
        /// unless their name marks them as public material.
        /// </summary>
        Config,

        /// <summary>
        /// The data root - bulk content the services serve and store: <c>modules</c>, the registry image store and
        /// the Code service's data. Outside those subtrees, a name that says secret or a secret folder above it still
        /// wins - the data root holds the occasional secret too.
        /// </summary>
        Data,
    }

    /// <remarks>owner read, group/world none.</remarks>
    private const UnixFileMode OwnerRead = UnixFileMode.UserRead;

    /// <remarks>owner rw, group/world none.</remarks>
    private const UnixFileMode OwnerOnly = UnixFileMode.UserRead | UnixFileMode.UserWrite;

    /// <remarks>owner rwx, group/world none.</remarks>
    private const UnixFileMode OwnerAll = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute;

    /// <remarks>
    /// owner rw, group/other read.
    /// </remarks>
    private const UnixFileMode Public = UnixFileMode.UserRead | UnixFileMode.UserWrite
        | UnixFileMode.GroupRead | UnixFileMode.OtherRead;

    /// <remarks>owner rwx, group and world read/execute - no group or world write and no special bits.</remarks>
    private const UnixFileMode NoGroupOrOtherWrite = UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute
        | UnixFileMode.GroupRead | UnixFileMode.GroupExecute
        | UnixFileMode.OtherRead | UnixFileMode.OtherExecute;

    /// <remarks>trees under the data root whose files keep their mode minus group and world write, whatever their names.</remarks>
    private static readonly string[][] ContentTrees =
    [
        ["modules"],
        ["registry-storage"],
        ["code", "workspaces"],
        ["code", "mirrors"],
        ["code", "snapshots"],
    ];

    /// <remarks>folder names under the data root whose contents are treated as secret.</remarks>
    private static readonly HashSet<string> SecretDirectories = new(StringComparer.Ordinal)
    {
        "dataprotection-keys", "signing-key", "tokens", "credentials", "vault",
    };

    /// <remarks>substrings that make a file name secret.</remarks>
    private static readonly string[] SecretNameParts = ["token", "password", "passwd", "secret", "credential", "privkey", "private", "signing-key"];

    private static readonly string[] SecretSuffixes = [".key", ".key.pem", ".env", ".acl", ".cred", ".creds"];

    private static readonly string[] PublicSuffixes = [".crt", ".pub", ".pub.pem", ".csr"];

    private static readonly string[] PublicNames = ["cert.pem", "chain.pem", "fullchain.pem"];

    /// <summary>The file mode one entry should carry. <paramref name="relativePath"/> is under <paramref name="root"/>
    /// and uses '/'. <paramref name="current"/> is the path's present mode; directories keep its group and world
    /// read/execute bits and get owner rwx, while special bits and group/world write are dropped.</summary>
    public static UnixFileMode For(Root root, string relativePath, bool isDirectory, UnixFileMode current)
    {
        // Directories stay traversable: owner rwx, group and world keep read/execute, nobody else writes.
        if (isDirectory)
        {
            // Mode example: 0775 becomes 0755, 0700 stays 0700 and 1777 becomes 0755. The mask
            // drops the special bits and group/world write, then owner rwx is forced back on.
            return (current & NoGroupOrOtherWrite) | OwnerAll;
        }

        // Empty segments are dropped, so "a//b/" splits into a and b.
        var segments = relativePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        var name = segments.Length > 0 ? segments[^1] : relativePath;

        // Content trees are checked before any secret-name rule, so a file named "token" under
        // modules or the registry store still keeps its mode minus group and world write.
        if (root is Root.Data && ContentTrees.Any(tree => StartsWith(segments, tree)))
        {
            // Execute bits survive here, so scripts and binaries in served content stay runnable.
            // For example, 0664 becomes 0644 and 4775 becomes 0755.
            return current & NoGroupOrOtherWrite;
        }

        // Under the data root, any secret folder among the parent segments makes the file secret,
        // however deep it sits. The last segment is the file itself and is left out of that check.
        if (IsSecretName(name) || (root is Root.Data && segments[..^1].Any(SecretDirectories.Contains)))
        {
            return Secret(current);
        }

        // Certificates and public keys are readable by everyone.
        if (IsPublicName(name))
        {
            return Public;
        }

        // Outside the content trees, data files fall back to keeping their mode minus group and
        // world write. Under the config root, anything unrecognised is owner-only.
        return root is Root.Data
            ? current & NoGroupOrOtherWrite
            : Secret(current);
    }

    /// <summary>Walks the tree at <paramref name="path"/> and moves every entry's mode toward <see cref="For"/>'s answer -
    /// <paramref name="root"/> says which (see <see cref="Root"/>). Symlinks, and under the data root the paths
    /// <see cref="IsLeftAsItIs"/> names, are skipped; entries it can't change or list are handed to
    /// <paramref name="warn"/>. Does nothing on Windows. Returns how many entries the walk changed.</summary>
    public static int Apply(Root root, string path, Action<string> warn)
    {
        if (OperatingSystem.IsWindows())
        {
            return 0;
        }

        var changed = 0;

        // The relative path is built from the walk itself, starting from "" at the root. It uses
        // '/' whatever the platform, to match For and IsLeftAsItIs.
        void Visit(FileSystemInfo entry, string relative)
        {
            // Symlinks lead into somebody else's tree, and paths left as they are aren't ours to change.
            if (entry.LinkTarget is not null || (root is Root.Data && IsLeftAsItIs(relative)))
            {
                return;
            }

            var isDirectory = entry is DirectoryInfo;

            try
            {
                var wanted = For(root, relative, isDirectory, entry.UnixFileMode);
                // Only real changes are written and counted, so a second run over an already-fixed
                // tree returns 0.
                if (wanted != entry.UnixFileMode)
                {
                    entry.UnixFileMode = wanted;
                    changed++;
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                warn($"{entry.FullName}: {e.Message}");
                // Still descend - whatever's under it may be this user's to fix even if this folder isn't.
            }

            if (entry is not DirectoryInfo directory)
            {
                return;
            }

            IEnumerable<FileSystemInfo> children;
            try
            {
                // The listing is materialised inside the try, so a failure to read the directory
                // is caught here rather than partway through the loop below.
                children = directory.EnumerateFileSystemInfos().ToList();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                warn($"{directory.FullName}: {e.Message}");
                // A directory that can't be listed is skipped after the warning, while its
                // siblings still get visited.
                return;
            }

            foreach (var child in children)
            {
                Visit(child, relative.Length == 0 ? child.Name : $"{relative}/{child.Name}");
            }
        }

        // The root itself is visited as a directory with relative path "". IsLeftAsItIs never
        // matches "", so the root is always adjusted.
        Visit(new DirectoryInfo(path), "");
        return changed;
    }

    /// <summary>Whether a path under the data root is left as it is: one listed in
    /// <see cref="StorageLayout.LeftAsTheyAre"/>, or a dot entry directly under the root.</summary>
    public static bool IsLeftAsItIs(string relativePath) =>
        relativePath.Length > 0
        && (StorageLayout.LeftAsTheyAre.Contains(relativePath) || relativePath[0] == '.' && !relativePath.Contains('/'));

    /// <summary>
    /// Only the owner's read and write bits survive, and owner read is always added. For example,
    /// 0644 becomes 0600, 0444 becomes 0400 and 0755 becomes 0600.
    /// </summary>
    private static UnixFileMode Secret(UnixFileMode current) => current & (UnixFileMode.UserRead | UnixFileMode.UserWrite) | UnixFileMode.UserRead;

    private static bool IsSecretName(string name)
    {
        var lower = name.ToLowerInvariant();
        // ".env" is listed on its own because EndsWith(".env") also covers names like "prod.env".
        return lower == ".env"
            || SecretSuffixes.Any(lower.EndsWith)
            || SecretNameParts.Any(lower.Contains);
    }
    private static bool IsPublicName(string name)
    {
        var lower = name.ToLowerInvariant();
        return PublicNames.Contains(lower) || PublicSuffixes.Any(lower.EndsWith);
    }

    /// <summary>
    /// The segment count must be strictly greater than the prefix's, so this matches only entries
    /// beneath the tree and never the tree's own path. Directories have already returned above
    /// anyway.
    /// </summary>
    private static bool StartsWith(string[] segments, string[] prefix) =>
        segments.Length > prefix.Length && segments.AsSpan(0, prefix.Length).SequenceEqual(prefix);
}
