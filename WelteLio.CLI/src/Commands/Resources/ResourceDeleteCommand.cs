using System.CommandLine;
using WelteLio.CLI.Options;

namespace WelteLio.CLI.Commands.Resources;

/// <summary>
/// Base for commands that delete one resource named by a TArg argument. Asks first; --yes (added
/// here) skips the question.
/// </summary>
public abstract class ResourceDeleteCommand<T, TArg> : BaseCommand
    where TArg : Argument<string>, new()
{
    private readonly TArg _argument = new();

    protected ResourceDeleteCommand(string name, string description)
        : base(name, description)
    {
        Add(_argument);
        Add(new YesOption());
    }

    protected abstract T LoadResource();

    /// <summary>
    /// The question asked before deleting; by default it names the argument's value.
    /// </summary>
    protected virtual string ConfirmationOf(T resource) => $"Delete '{ParseResult.GetValue(_argument)}'?";

    protected abstract Task DeleteResourceInstanceAsync(T resource);

    protected abstract void OnResourceDeleted(T resource);

    protected override async Task ExecuteAsync()
    {
        var resource = LoadResource();
        // Confirm throws when the answer is no, so nothing is deleted then.
        Confirm(ConfirmationOf(resource));
        await DeleteResourceInstanceAsync(resource);
        OnResourceDeleted(resource);
    }
}
