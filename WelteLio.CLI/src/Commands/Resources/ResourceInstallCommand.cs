using System.CommandLine;

namespace WelteLio.CLI.Commands.Resources;

/// <summary>
/// Base for commands that install one resource named by a TArg argument.
/// </summary>
public abstract class ResourceInstallCommand<T, TArg> : BaseCommand
    where TArg : Argument<string>, new()
{
    protected ResourceInstallCommand(string name, string description)
        : base(name, description)
    {
        Add(new TArg());
    }

    protected abstract Task<T> InstallResourceInstanceAsync();

    protected abstract void OnResourceInstalled(T resource);

    protected override async Task ExecuteAsync()
    {
        var resource = await InstallResourceInstanceAsync();
        OnResourceInstalled(resource);
    }
}
