using System;

namespace WelteLio.CLI.Exceptions;

/// <summary>
/// An error caused by the system (exit code 2)
/// </summary>
public class SystemErrorException : CliException
{
    /// <summary>
    /// Exit code 2 lets scripts tell system failures from bad input.
    /// </summary>
    public SystemErrorException(string message, Exception? innerException = null)
        : base(message, 2, innerException)
    {
    }
}
