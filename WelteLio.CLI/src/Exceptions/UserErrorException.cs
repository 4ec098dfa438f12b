using System;

namespace WelteLio.CLI.Exceptions;

/// <summary>
/// An error caused by the user's input (exit code 1)
/// </summary>
public class UserErrorException : CliException
{
    /// <summary>
    /// Same exit code as the base default, so the type marks it as input error.
    /// </summary>
    public UserErrorException(string message, Exception? innerException = null)
        : base(message, 1, innerException)
    {
    }
}
