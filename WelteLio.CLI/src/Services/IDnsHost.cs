using System.Net;
using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Services;

/// <summary>
/// Host-facing surface the DNS runtime needs: the one external operation the
/// runtime uses (systemd-resolve), the /etc handoff filesystem operations,
/// the scoped release-to-system-default resolved drop-in, the resolvectl
/// configuration snapshots taken on enable, and the release health check —
/// all bridged through the runtime-secrets host channel, which supplies the
/// single guarded host execution. Every filesystem path is interpreted by
/// the bridge against the daemon's real filesystem, never the CLI's mount
/// namespace.
/// </summary>
public interface IDnsHost {
    /// <summary>Runs one host program with optional environment, decoded and bounded.</summary>
    Task<HostProcessResult> RunAsync(string program, IReadOnlyList<string> arguments, IReadOnlyDictionary<string, string>? environment = null, TimeSpan? timeout = null);

    /// <summary>Whether a host path exists (symlinks judged by what they point at).</summary>
    bool Exists(string path);

    /// <summary>Reads a host file as text.</summary>
    string ReadFile(string path);

    /// <summary>The target a host symlink points at; throws when the path is not a symlink.</summary>
    string LinkTarget(string path);

    /// <summary>Lists a directory's files with each file's text.</summary>
    IReadOnlyList<(string Path, string Content)> ReadDirectory(string directory);

    /// <summary>Writes a host file as one unit, truncating first (no stale tail).</summary>
    void WriteFile(string path, string content, UnixFileMode mode);

    /// <summary>Creates a host symlink (replacing an existing symlink at the path).</summary>
    void Link(string path, string target);

    /// <summary>Renames a host path, replacing the destination.</summary>
    void Move(string from, string to);

    /// <summary>Copies a host file, replacing the destination.</summary>
    void Copy(string from, string to);

    /// <summary>Deletes a host file or symlink; tolerates absence.</summary>
    void Delete(string path);

    /// <summary>The resolvectl configuration snapshot, in the drop-in's format, ready for the scoped host write.</summary>
    IReadOnlyList<(string Nameserver, string Interface)> ResolvedConfiguration();

    /// <summary>Whether the resolver at <paramref name="sentinel"/> answers, authenticated by the per-install query token; no plaintext fallback.</summary>
    Task<bool> AnswersAsync(IPAddress sentinel);

    /// <summary>Waits on the injectable monotonic clock (never the wall clock).</summary>
    Task DelayAsync(TimeSpan delay);
}
