/*
 * Runs this service's own Valkey as a Docker Compose stack, using the docker-compose.yml beside
 * the executable, when the configuration marks it managed. RunAsync checks that file exists,
 * creates the data directory, fetches or creates the stored password, writes the env file and
 * brings the stack up. Every failure is logged and the service carries on without Valkey rather
 * than failing startup. RunAsync keeps the logger, env file path and a started flag for ExitAsync,
 * which takes the stack down only when it came up.
 */
using Microsoft.AspNetCore.Builder;

using Microsoft.Extensions.Logging;

using Bellemex.Toolbox.Tasks;
using WelteLio.Shared.Configuration;
using WelteLio.Shared.Docker;

namespace WelteLio.Shared.Valkey;

/// <summary>
/// Starts the Valkey a managed service runs for itself as a Docker container on this machine,
/// through the docker-compose.yml that sits next to the executable, and stops it again on exit
/// (keeping its data).
/// </summary>
public abstract class ManagedValkeyTask : ISchedulerTask
{
    /// <summary>Which Valkey this hosts.</summary>
    protected abstract ManagedValkey Valkey { get; }

    /// <summary>
    /// Set only after compose up returns exit code 0, so a stack that failed or was never started
    /// is never taken down.
    /// </summary>
    private bool _started;
    private ILogger? _logger;
    /// <summary>
    /// ExitAsync gets no storage path, so it reuses this path to rebuild the same stack with the
    /// same env file.
    /// </summary>
    private string? _envFilePath;

    private static string ComposeFilePath => Path.Combine(AppContext.BaseDirectory, "docker-compose.yml");

    /// <inheritdoc />
    public Task BuildAsync(ITaskScheduler scheduler, WebApplicationBuilder builder)
        => Task.CompletedTask;

    /// <inheritdoc />
    public async Task RunAsync(ITaskScheduler scheduler, WebApplication app)
    {
        var managed = scheduler.Configuration.Get<ManagedValkeyConfiguration>();
        // Returns before anything is touched, leaving _started false so ExitAsync does nothing.
        if (!managed.IsManaged)
        {
            return;
        }

        var name = Valkey.DisplayName;
        var storagePath = scheduler.Configuration.Get<GlobalConfiguration>().StoragePath;

        var logger = _logger = scheduler.GetCurrentLogger<ManagedValkeyTask>();
        var envFilePath = _envFilePath = Valkey.EnvFilePath(storagePath);
        var compose = new DockerComposeStack(Valkey.ComposeProjectName, ComposeFilePath, logger, envFilePath);
        if (!compose.ComposeFileExists)
        {
            logger.LogError("docker-compose.yml not found at {ComposeFilePath}: {Service}'s Valkey can't be started", ComposeFilePath, name);
            return;
        }

        OwnerOnlyFile.CreateDirectory(Valkey.DataDirectory(storagePath));

        // The password file is reused across starts, so it matches the password
        // ManagedValkey.Connection gives this service's clients.
        var password = Valkey.GetOrCreatePassword(storagePath);
        Valkey.WriteEnvFile(envFilePath, managed, storagePath, password);
        logger.LogInformation("Starting {Service}'s Valkey container ({ComposeFilePath})...", name, ComposeFilePath);

        int exitCode;
        try
        {
            // A thrown exception is treated like a failed start: logged, and the service runs on.
            exitCode = await compose.UpAsync(true);
        }
        catch (Exception error)
        {
            logger.LogError(error, "Could not start {Service}'s Valkey container; {Service} runs on without it", name, name);
            return;
        }

        if (exitCode != 0)
        {
            logger.LogError("'docker compose up -d --wait' exited with code {ExitCode}: {Service} runs on without Valkey. Is rootless Docker installed? Run: weltelio host install-docker (as root) - or point {Service} at a Valkey of its own with valkey:host and valkey:password.", exitCode, name, name);
            return;
        }

        _started = true;
        logger.LogInformation("{Service}'s Valkey container is up ({Host}:{Port})", name, ManagedValkey.LoopbackHost, Valkey.PortOf(managed));
    }

    /// <inheritdoc />
    public async Task ExitAsync(ITaskScheduler scheduler)
    {
        // The null logger check also covers ExitAsync running when RunAsync never got past the
        // managed check.
        if (!_started || _logger is null)
        {
            return;
        }

        try
        {
            _logger.LogInformation("Stopping {Service}'s Valkey container (data is kept)...", Valkey.DisplayName);
            var compose = new DockerComposeStack(Valkey.ComposeProjectName, ComposeFilePath, _logger, _envFilePath);
            var exitCode = await compose.DownAsync();
            if (exitCode != 0)
            {
                _logger.LogWarning("'docker compose down' exited with code {ExitCode}", exitCode);
            }
        }
        catch (Exception error)
        {
            // Only a warning, so shutdown continues even if the container can't be stopped.
            _logger.LogWarning(error, "Failed to stop {Service}'s Valkey container", Valkey.DisplayName);
        }
    }
}
