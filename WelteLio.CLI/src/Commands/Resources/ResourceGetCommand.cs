using System.CommandLine;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Resources;

/// <summary>
/// Base for commands that list resources: fetches them with GetResourcesAsync, then shows them
/// with DisplayResources, which by default prints each one through DisplayResource.
/// </summary>
public abstract class ResourceGetCommand<T> : BaseCommand
{
    private readonly string _pluralName;

    protected ResourceGetCommand(string name, string description, string pluralName, params Option[] options)
        : base(name, description)
    {
        _pluralName = pluralName;
        foreach (var option in options)
        {
            Add(option);
        }
    }

    protected abstract Task<IReadOnlyList<T>> GetResourcesAsync();

    protected abstract void DisplayResource(T resource);

    protected virtual void DisplayResources(IReadOnlyList<T> resources)
    {
        if (resources.Count == 0)
        {
            LogMessage.AsWarning($"No {_pluralName.ToLowerInvariant()} found.");
            return;
        }

        LogMessage.AsInfo($"{_pluralName}:");
        foreach (var resource in resources)
        {
            DisplayResource(resource);
        }
    }

    protected override async Task ExecuteAsync()
    {
        var resources = await GetResourcesAsync();
        DisplayResources(resources);
    }
}
