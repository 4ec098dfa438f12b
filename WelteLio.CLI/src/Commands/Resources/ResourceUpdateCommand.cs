using System.CommandLine;

namespace WelteLio.CLI.Commands.Resources;

/// <summary>
/// Base for commands that update one resource named by a TArg argument (which may be optional,
/// for commands that also take --all).
/// </summary>
public abstract class ResourceUpdateCommand<T, TArg> : BaseCommand
    where TArg : Argument<string?>, new()
{
    protected ResourceUpdateCommand(string name, string description)
        : base(name, description)
    {
        Add(new TArg());
    }

    protected abstract T LoadResource();

    protected abstract Task UpdateResourceInstanceAsync(T resource);

    protected abstract void OnResourceUpdated(T resource);

    protected override async Task ExecuteAsync()
    {
        var resource = LoadResource();
        await UpdateResourceInstanceAsync(resource);
        OnResourceUpdated(resource);
    }
}
