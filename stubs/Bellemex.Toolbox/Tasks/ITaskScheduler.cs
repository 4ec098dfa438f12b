// Stand-in for the maker's toolbox (Bellemex.Toolbox / Talaryon.Toolbox): the task scheduler a
// service host runs its start-up tasks with. Only the interfaces the project's tasks implement
// and call; the hosts that run them are not part of this repository.
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Logging;

namespace Bellemex.Toolbox.Tasks;

/// <summary>The settings a scheduler hands its tasks; the project's <c>TalaryonConfiguration</c> is one.</summary>
public interface ITaskConfiguration
{
    /// <summary>A new <typeparamref name="T"/> with its configuration properties filled.</summary>
    T Get<T>() where T : new();
}

/// <summary>What a task sees of the scheduler running it.</summary>
public interface ITaskScheduler
{
    ITaskConfiguration Configuration { get; }

    ILogger<T> GetCurrentLogger<T>();
}

/// <summary>A task the scheduler runs in each phase: build, run and exit.</summary>
public interface ISchedulerTask : ISchedulerBuildTask, ISchedulerRunTask, ISchedulerExitTask
{
}

/// <summary>Runs while the web application is being built.</summary>
public interface ISchedulerBuildTask
{
    Task BuildAsync(ITaskScheduler scheduler, WebApplicationBuilder builder);
}

/// <summary>Runs once the web application is built, before it starts serving.</summary>
public interface ISchedulerRunTask
{
    Task RunAsync(ITaskScheduler scheduler, WebApplication app);
}

/// <summary>Runs when the service shuts down.</summary>
public interface ISchedulerExitTask
{
    Task ExitAsync(ITaskScheduler scheduler);
}
