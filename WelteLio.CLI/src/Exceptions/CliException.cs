using System;

namespace WelteLio.CLI.Exceptions;

/// <summary>
/// Base exception for CLI errors, carrying the process exit code
/// </summary>
public class CliException : Exception
{
    /// <summary>
    /// Exit code defaults to 1; the subclasses pin 1, 2 and 3.
    /// </summary>
    public CliException(string message, int exitCode = 1, Exception? innerException = null)
        : base(message, innerException)
    {
        ExitCode = exitCode;
    }

    public int ExitCode { get; }

    /// <summary>
    /// False unless set; the message alone is the default output.
    /// </summary>
    public bool ShowStackTrace { get; set; }
}
