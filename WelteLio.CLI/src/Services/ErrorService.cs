using WelteLio.CLI.Exceptions;

namespace WelteLio.CLI.Services;

/// <summary>
/// Keeps the last error and the exit code for Program, which prints them; prints nothing itself.
/// </summary>
public class ErrorService : IErrorService
{
    public Exception? LastException { get; private set; }

    public int ExitCode { get; private set; }

    /// <summary>
    /// A CliException brings its own exit code; any other exception keeps the code already set,
    /// or 1.
    /// </summary>
    public void LogError(Exception exception)
    {
        LastException = exception;
        ExitCode = exception is CliException cliException
            ? cliException.ExitCode
            : ExitCode > 0 ? ExitCode : 1;
    }

    public void SetExitCode(int exitCode)
    {
        ExitCode = exitCode;
    }
}
