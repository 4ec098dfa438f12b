using System;

namespace WelteLio.CLI.Exceptions;

/// <summary>
/// An error in the configuration (exit code 3)
/// </summary>
public class ConfigurationException : CliException
{
    /// <summary>
    /// Exit code 3, distinct from input (1) and system (2) errors.
    /// </summary>
    public ConfigurationException(string message, Exception? innerException = null)
        : base(message, 3, innerException)
    {
    }
}
