namespace WelteLio.CLI.Services;

/// <summary>
/// An exclusive lock shared by every process on the machine: a lock file held open with
/// FileShare.None. The file stays in place; only the open handle is the lock.
/// </summary>
public static class CrossProcessFileLock
{
    private static readonly TimeSpan RetryDelay = TimeSpan.FromMilliseconds(100);

    /// <summary>
    /// Tries until <paramref name="timeout"/> has passed; null if another process still holds the
    /// lock then. Disposing the result releases it.
    /// </summary>
    public static async Task<IDisposable?> TryAcquireAsync(string lockFile, TimeSpan timeout, CancellationToken ct)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(lockFile));
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var deadline = DateTime.UtcNow + timeout;
        while (true)
        {
            ct.ThrowIfCancellationRequested();
            try
            {
                return new FileStream(lockFile, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException) when (DateTime.UtcNow < deadline)
            {
                // Held by another process (a sharing violation): wait and try again.
            }
            catch (IOException)
            {
                return null;
            }

            await Task.Delay(RetryDelay, ct);
        }
    }
}
