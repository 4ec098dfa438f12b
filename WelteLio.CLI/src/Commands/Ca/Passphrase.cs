namespace WelteLio.CLI.Commands.Ca;

/// <summary>
/// Reads a passphrase without echoing it and without letting it travel through
/// command-line arguments (where it would land in shell history): the
/// WELTELIO_CA_PASSPHRASE environment variable takes precedence, and an
/// interactive run reads it from the console.
/// </summary>
internal static class Passphrase
{
    public const string EnvironmentVariable = "WELTELIO_CA_PASSPHRASE";

    /// <remarks>
    /// Named by what it protects: a CA root (WELTELIO_CA_PASSPHRASE, the
    /// default here) or an update signing key (WELTELIO_MAINTENANCE_PASSPHRASE
    /// - same machinery, a different prompt).
    /// </remarks>
    public const string SigningKeyVariable = "WELTELIO_MAINTENANCE_PASSPHRASE";

    /// <summary>
    /// Keys and roots are stolen and brute-forced offline, so the floor is the
    /// point.
    /// </summary>
    private const int MinimumLength = 12;

    /// <param name="confirm">Ask twice - for a new passphrase, where a typo otherwise locks the key away.</param>
    public static string Read(string prompt, bool confirm, string environmentVariable = EnvironmentVariable)
    {
        // An empty environment variable counts as unset and falls through to the prompt; a
        // non-empty one is never confirmed but must still meet the minimum length.
        var fromEnvironment = Environment.GetEnvironmentVariable(environmentVariable);
        if (!string.IsNullOrEmpty(fromEnvironment))
        {
            return Checked(fromEnvironment);
        }

        var first = ReadHidden(prompt);
        // Confirmation compares the raw strings before the length check, so a mismatch is reported
        // before a too-short passphrase.
        if (confirm && ReadHidden("Repeat it") != first)
        {
            throw new Exceptions.UserErrorException("The passphrases differ.");
        }

        return Checked(first);
    }

    private static string Checked(string passphrase)
    {
        if (passphrase.Length < MinimumLength)
        {
            throw new Exceptions.UserErrorException($"A passphrase of at least {MinimumLength} characters is needed: it is all that protects the key.");
        }
        return passphrase;
    }

    private static string ReadHidden(string prompt)
    {
        Console.Write(prompt + ": ");

        // With redirected input ReadKey can't be used, so a whole line is read instead; end of
        // input gives an empty string, which then fails the length check.
        if (Console.IsInputRedirected)
        {
            var piped = Console.ReadLine() ?? string.Empty;
            Console.WriteLine();
            return piped;
        }

        var chars = new List<char>();
        while (true)
        {
            var key = Console.ReadKey(intercept: true);
            if (key.Key == ConsoleKey.Enter)
            {
                break;
            }
            // Backspace on an empty buffer is ignored rather than failing.
            if (key.Key == ConsoleKey.Backspace)
            {
                if (chars.Count > 0) chars.RemoveAt(chars.Count - 1);
                continue;
            }
            // Control characters such as Tab or Escape are dropped and never become part of the
            // passphrase.
            if (!char.IsControl(key.KeyChar))
            {
                chars.Add(key.KeyChar);
            }
        }

        Console.WriteLine();
        return new string(chars.ToArray());
    }
}
