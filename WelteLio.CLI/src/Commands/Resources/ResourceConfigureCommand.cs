/*
 * Base for commands that register one string argument of type TArg and run a synchronous Configure
 * step when executed.
 */
using System;
using System.CommandLine;
using System.Threading.Tasks;
using WelteLio.CLI.Commands;
using WelteLio.CLI.Arguments;

namespace WelteLio.CLI.Commands.Resources
{
    public abstract class ResourceConfigureCommand<TArg> : BaseCommand 
        where TArg : Argument<string>, new()
    {
        protected ResourceConfigureCommand(string name, string description) : base(name, description)
        {
            Add(new TArg());
        }

        protected abstract void Configure();

        protected override async Task ExecuteAsync()
        {
            Configure();
            // Awaiting a completed task keeps the async override without adding asynchronous work.
            await Task.CompletedTask;
        }
    }
}
