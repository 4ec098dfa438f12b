using System;

namespace WelteLio.CLI.Services;

/// <summary>
/// Service interface for error handling.
/// </summary>
public interface IErrorService {
    /// <summary>
    /// Gets the last exception that occurred.
    /// </summary>
    Exception? LastException { get; }

    /// <summary>
    /// Gets the exit code.
    /// </summary>
    int ExitCode { get; }

    /// <summary>
    /// Logs an error.
    /// </summary>
    /// <param name="exception">The exception to log.</param>
    void LogError(Exception exception);

    /// <summary>
    /// Sets the exit code.
    /// </summary>
    /// <param name="exitCode">The exit code.</param>
    void SetExitCode(int exitCode);
}
