using System.Diagnostics;

namespace WelteLio.Shared;

/// <summary>
/// Storage of key material sealed with <c>systemd-creds --user</c>: the sealed blob is a
/// <c>.cred</c> file (<see cref="Suffix"/>) next to where the key would be, named after the key's
/// file name. Where that is not available the key is kept as an owner-only plain file.
/// </summary>
public static class ProtectedKeyFile
{
    /// <summary>The suffix of a key's protected form.</summary>
    public const string Suffix = ".cred";

    /// <summary>
    /// Whether systemd-creds could seal a test text and give it back, checked once per process.
    /// </summary>
    public static bool Available => SystemdCredsAvailable.Value;

    /// <summary>Whether <paramref name="path"/> or its protected form is on disk.</summary>
    public static bool Exists(string path) => File.Exists(path) || File.Exists(path + Suffix);

    /// <summary>Whether the protected form is on disk.</summary>
    public static bool IsProtected(string path) => File.Exists(path + Suffix);

    /// <summary>The plain text of the key stored at <paramref name="path"/> in either form.</summary>
    public static string ReadAllText(string path)
    {
        var protectedForm = path + Suffix;
        return File.Exists(protectedForm)
            ? Run("decrypt", path, [protectedForm, "-"])
            : File.ReadAllText(path);
    }

    /// <summary>
    /// Writes the key text sealed when <paramref name="protect"/> is set and systemd-creds is
    /// available, as an owner-only plain file otherwise. The other form is removed.
    /// </summary>
    public static void WriteAllText(string path, string contents, bool protect)
    {
        if (protect && Available)
        {
            // The sealed output goes to a temporary name first, so an existing .cred file stays
            // whole if encryption fails.
            Run("encrypt", path, ["-", path + ".cred.tmp"], contents);
            File.Move(path + ".cred.tmp", path + Suffix, overwrite: true);
            // The mode is set after the move, so it is the final file that ends up owner-only.
            OwnerOnly(path + Suffix);
            // The plain key is removed only after the sealed file is in place; a failure before
            // this leaves the old forms on disk.
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            return;
        }

        OwnerOnlyFile.WriteAllText(path, contents);
        // A sealed form left over would win over the new plain file in ReadAllText, so it is
        // deleted.
        if (File.Exists(path + Suffix))
        {
            File.Delete(path + Suffix);
        }
    }

    /// <summary>
    /// Brings an existing plain key to the protected form when possible. True when only the
    /// protected form is left afterwards; false when the key could not be sealed here and no
    /// protected form exists. Throws when the sealed form does not read back as the key, leaving
    /// the plain key in place.
    /// </summary>
    public static bool Protect(string path)
    {
        // Already sealed with no plain copy left: nothing to do.
        if (IsProtected(path) && !File.Exists(path))
        {
            return true;
        }
        // Without a plain key, or without systemd-creds, the result only reports whether a sealed
        // form is already there.
        if (!File.Exists(path) || !Available)
        {
            return IsProtected(path);
        }

        var contents = File.ReadAllText(path);
        Run("encrypt", path, ["-", path + ".cred.tmp"], contents);

        // The plain key is only removed once the sealed form reads back as the key.
        if (Run("decrypt", path, [path + ".cred.tmp", "-"]) != contents)
        {
            File.Delete(path + ".cred.tmp");
            throw new InvalidOperationException(
                $"systemd-creds did not give back the key it encrypted ({path}); left it as it was");
        }

        File.Move(path + ".cred.tmp", path + Suffix, overwrite: true);
        OwnerOnly(path + Suffix);
        File.Delete(path);
        return true;
    }

    /// <summary>
    /// Seals a piece of text with <c>systemd-creds encrypt --user</c> under the given name and
    /// returns the sealed output, trimmed.
    /// </summary>
    public static string EncryptText(string name, string plaintext)
    {
        // The trim removes the trailing newline from the output; DecryptText passes its input
        // through unchanged.
        return RunNamed("encrypt", name, name, ["-", "-"], plaintext).Trim();
    }

    /// <summary>
    /// The plain text of a <paramref name="ciphertext"/> that <see cref="EncryptText"/> produced
    /// under the same name.
    /// </summary>
    public static string DecryptText(string name, string ciphertext)
    {
        return RunNamed("decrypt", name, name, ["-", "-"], ciphertext);
    }

    private static void OwnerOnly(string path)
    {
        if (!OperatingSystem.IsWindows())
        {
            File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
    }

    /// <summary>
    /// The credential name is the key's file name, so decrypt must see the same file name that
    /// encrypt saw, and renaming the key breaks reading its .cred file.
    /// </summary>
    private static string Run(string verb, string path, string[] arguments, string? input = null) =>
        RunNamed(verb, Path.GetFileName(path), path, arguments, input);

    /// <summary>
    /// Runs <c>systemd-creds <paramref name="verb"/> --user --name=<paramref name="name"/></c>
    /// with the given arguments and input and returns its output; <paramref name="label"/> names
    /// the subject in the error.
    /// </summary>
    private static string RunNamed(
        string verb, string name, string label, string[] arguments, string? input)
    {
        var info = new ProcessStartInfo("systemd-creds")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
        };
        info.ArgumentList.Add(verb);
        info.ArgumentList.Add("--user");
        info.ArgumentList.Add($"--name={name}");
        foreach (var argument in arguments)
        {
            info.ArgumentList.Add(argument);
        }

        using var process = Process.Start(info)
            ?? throw new InvalidOperationException("systemd-creds could not be started");
        if (input != null)
        {
            process.StandardInput.Write(input);
        }
        // Closing stdin signals the end of input; without it systemd-creds keeps waiting to read.
        process.StandardInput.Close();
        // Both streams are read to the end before waiting on the process.
        var output = process.StandardOutput.ReadToEnd();
        var error = process.StandardError.ReadToEnd();
        // Any exit code other than zero, or no exit within 30 seconds, throws with the captured
        // stderr.
        if (!process.WaitForExit(TimeSpan.FromSeconds(30)) || process.ExitCode != 0)
        {
            throw new InvalidOperationException(
                $"systemd-creds {verb} failed for {label}: {error.Trim()}");
        }
        return output;
    }

    private static bool Probe()
    {
        if (!OperatingSystem.IsLinux())
        {
            return false;
        }

        try
        {
            // The process id keeps probes from processes running at the same time off each other's
            // file.
            var path = Path.Combine(Path.GetTempPath(), $"weltelio-creds-probe-{Environment.ProcessId}");
            try
            {
                Run("encrypt", "probe", ["-", path], "probe");
                // Available only if the text survives a full round trip, not just a successful
                // encrypt.
                return Run("decrypt", "probe", [path, "-"]) == "probe";
            }
            finally
            {
                File.Delete(path);
            }
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Lazy runs the probe once, on first use of Available, and not at type load.
    /// </summary>
    private static readonly Lazy<bool> SystemdCredsAvailable = new(Probe);
}
