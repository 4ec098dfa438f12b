/*
 * Implements the DNS host operations against the real machine. Processes run through HostProcess
 * and file work goes straight to System.IO. Resolver configuration and sentinel probing go to
 * InternalDns, with a fixed two-second probe timeout. A symbolic link counts as existing even when
 * its target is missing. Link and Move depend on that: Link clears whatever is at the path first,
 * and Move recreates a link instead of moving file contents.
 */
using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Services;

/// <inheritdoc cref="IDnsHost"/>
public sealed class SystemDnsHost : IDnsHost
{
    /// <inheritdoc />
    public Task<HostProcessResult> RunAsync(string program,
                                            IReadOnlyList<string> arguments,
                                            IReadOnlyDictionary<string, string>? environment = null,
                                            TimeSpan? timeout = null)
                                            => HostProcess.RunAsync(program, arguments, environment, timeout);

    /// <inheritdoc />
    public bool Exists(string path) => File.Exists(path) || Directory.Exists(path) || LinkTarget(path) is not null;

    /// <inheritdoc />
    public string? ReadFile(string path) => File.Exists(path) ? File.ReadAllText(path) : null;

    /// <inheritdoc />
    public string? LinkTarget(string path) => new FileInfo(path).LinkTarget;

    /// <inheritdoc />
    public IReadOnlyList<(string Path, string Content)> ReadDirectory(string directory)
    {
        if (!Directory.Exists(directory))
        {
            // A missing directory yields an empty list instead of throwing.
            return [];
        }

        // Sorting the full paths ordinally gives the same order regardless of culture; each file
        // is read whole.
        return Directory.GetFiles(directory).Order(StringComparer.Ordinal)
                        .Select(path => (path, File.ReadAllText(path))).ToList();
    }

    /// <inheritdoc />
    public void WriteFile(string path, string content, UnixFileMode mode)
    {
        // The parent directory is created first so that writing into a new directory does not
        // fail.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllText(path, content);

        // Windows has no mode bits to set.
        if (!OperatingSystem.IsWindows())
        {
            // The mode is set after the content is written, so it applies whether or not the file
            // existed before.
            File.SetUnixFileMode(path, mode);
        }
    }

    /// <inheritdoc />
    public void Link(string path, string target)
    {
        if (Exists(path))
        {
            // The existing entry is removed because creating a symbolic link fails when the path
            // is taken; because Exists checks LinkTarget, a dangling link is removed too.
            File.Delete(path);
        }

        File.CreateSymbolicLink(path, target);
    }

    /// <inheritdoc />
    public void Move(string from, string to)
    {
        // A link is moved by recreating it at the destination with the same target.
        var target = LinkTarget(from);

        if (target is not null)
        {
            // Link replaces any entry already at the destination before the source link is
            // deleted.
            Link(to, target);
            File.Delete(from);

            return;
        }

        // A regular file replaces any file already at the destination.
        File.Move(from, to, overwrite: true);
    }

    /// <inheritdoc />
    public void Copy(string from, string to) => File.Copy(from, to, overwrite: true);

    /// <inheritdoc />
    public void Delete(string path) => File.Delete(path);

    /// <inheritdoc />
    public IReadOnlyList<(string Nameserver, string Interface)> ResolvedConfiguration()
        => InternalDns.ReadResolvedConfiguration();

    /// <inheritdoc />
    public Task<bool> AnswersAsync(System.Net.IPAddress sentinel)
        => InternalDns.AnswersAsync(sentinel, TimeSpan.FromSeconds(2));

    /// <inheritdoc />
    public Task DelayAsync(TimeSpan delay) => Task.Delay(delay);
}
