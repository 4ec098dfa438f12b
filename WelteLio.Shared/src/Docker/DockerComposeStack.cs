using Microsoft.Extensions.Logging;
using WelteLio.Shared.Hosts;

namespace WelteLio.Shared.Docker;

/// <summary>
/// One compose project on this machine: <c>docker compose -p {project} -f {file} [--env-file {env}]</c>,
/// brought up and down through the docker CLI of the user the service runs as.
/// </summary>
public sealed class DockerComposeStack(string projectName, string composeFilePath, ILogger? logger = null, string? envFilePath = null)
{
    public bool ComposeFileExists => File.Exists(composeFilePath);

    /// <summary><c>up -d</c>, with <c>--wait</c> for the containers' health when <paramref name="wait"/>; the exit code.</summary>
    public Task<int> UpAsync(bool wait, CancellationToken cancellationToken = default) =>
        RunAsync(wait ? ["up", "-d", "--wait"] : ["up", "-d"], cancellationToken);

    /// <summary><c>down</c>, which keeps the volumes and bind-mounted data; the exit code.</summary>
    public Task<int> DownAsync(CancellationToken cancellationToken = default) =>
        RunAsync(["down"], cancellationToken);

    private async Task<int> RunAsync(IReadOnlyList<string> command, CancellationToken cancellationToken)
    {
        List<string> arguments = ["compose", "-p", projectName, "-f", composeFilePath];
        if (!string.IsNullOrEmpty(envFilePath))
        {
            arguments.AddRange(["--env-file", envFilePath]);
        }
        arguments.AddRange(command);

        var result = await HostProcess.RunAsync("docker", arguments, cancellationToken: cancellationToken);
        if (!result.Success)
        {
            logger?.LogWarning("docker {Arguments} failed: {Error}", string.Join(' ', arguments), result.StandardError.Trim());
        }
        return result.ExitCode;
    }
}
