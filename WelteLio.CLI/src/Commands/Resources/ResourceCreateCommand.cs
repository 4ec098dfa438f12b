using System.CommandLine;

namespace WelteLio.CLI.Commands.Resources;

/// <summary>
/// Base for commands that create one resource named by a TArg argument. TArg needs a
/// parameterless constructor because it is created here.
/// </summary>
public abstract class ResourceCreateCommand<T, TArg> : BaseCommand
    where TArg : Argument<string>, new()
{
    protected ResourceCreateCommand(string name, string description)
        : base(name, description)
    {
        Add(new TArg());
    }

    protected abstract Task<T> CreateResourceInstanceAsync();

    protected abstract void OnResourceCreated(T resource);

    protected override async Task ExecuteAsync()
    {
        var resource = await CreateResourceInstanceAsync();
        OnResourceCreated(resource);
    }
}
