using System.IO;

namespace WelteLio.Shared;

/// <summary>
/// A file or directory only its owner may read or change: POSIX permissions (mode 0700/0600)
/// where the host has them; on Windows the plain file system calls are used.
/// </summary>
public static class OwnerOnlyFile
{
    private const UnixFileMode OwnerReadWrite = UnixFileMode.UserRead | UnixFileMode.UserWrite;

    /// <summary>A directory for this user's private state.</summary>
    public static void CreateDirectory(string path)
    {
        if (OperatingSystem.IsWindows())
        {
            Directory.CreateDirectory(path);
            return;
        }

        // Owner execute is needed to enter the directory; group and other get nothing.
        Directory.CreateDirectory(path,
            UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
    }

    /// <summary>
    /// Replaces the content of a file, keeping it owner-only. On POSIX an existing file gets mode
    /// 0600 before it is overwritten, and a new one is created with that mode; on Windows the text
    /// is written as is.
    /// </summary>
    public static void WriteAllText(string path, string contents)
    {
        if (OperatingSystem.IsWindows())
        {
            File.WriteAllText(path, contents);
            return;
        }

        if (File.Exists(path))
        {
            // A file that already exists keeps its mode under FileMode.Create, so it is narrowed
            // before the new content is written into it.
            File.SetUnixFileMode(path, OwnerReadWrite);
        }

        using var stream = new FileStream(path, new FileStreamOptions
        {
            Mode = FileMode.Create,
            Access = FileAccess.Write,
            UnixCreateMode = OwnerReadWrite
        });
        using var writer = new StreamWriter(stream);
        writer.Write(contents);
    }

    /// <summary>
    /// Drops every permission but the owner's read and write from an existing file. Nothing is
    /// done on Windows or when the file is missing.
    /// </summary>
    public static void Restrict(string path)
    {
        if (OperatingSystem.IsWindows() || !File.Exists(path))
        {
            return;
        }

        var mode = File.GetUnixFileMode(path);
        // Execute and every group and other bit are dropped, and no bit is added: a file without
        // owner write stays without it.
        var cleaned = mode & OwnerReadWrite;
        // The mode is only set when a bit actually has to go.
        if (cleaned != mode)
        {
            File.SetUnixFileMode(path, cleaned);
        }
    }
}
