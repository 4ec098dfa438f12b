/*
 * Entry point of the weltelio command-line tool. It answers a leading --version without building
 * anything, then builds the dependency-injection container and registers each subcommand with the
 * same service provider. It then parses and runs the arguments. Exceptions from parsing or running
 * are recorded in the shared error service, whose exit code and last exception then decide what is
 * logged and which code the process exits with.
 */
using System.CommandLine;
using System.CommandLine.Help;
using System.Reflection;

using WelteLio.CLI.Commands;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Extensions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

using Microsoft.Extensions.DependencyInjection;

using Bellemex.Toolbox.Logging;
using WelteLio.Shared.Hosts;

public class Program
{
    private static void Main(string[] args)
    {
        // Matched only as the very first argument, and before the service container is built.
        if (args.Length > 0 && args[0] == "--version")
        {
            var asm = typeof(Program).Assembly;
            var version = asm.GetName().Version?.ToString() ?? "unknown";
            // Prefers the informational version, falling back to the assembly version, then to
            // "unknown".
            var info = asm.GetCustomAttribute<System.Reflection.AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? version;
            Console.WriteLine($"weltelio version {info}");
            Environment.Exit(0);
        }

        var services = new ServiceCollection().AddCliServices().BuildServiceProvider();

        VerboseOption verboseOption = new();

        var rootCommand = new Command("weltelio", "WelteLio: set up and run this host's services, modules, Sentinel and Registry")
        {
            new HelpOption(),
            new Option<bool>("--version")
            {
                Description = "Show the CLI's version"
            },
            verboseOption
        };

        var commands = new BaseCommand[]
        {
            new StatusCommand(),
            new LoginCommand(),
            new LogoutCommand(),
            new WhoAmICommand(),
            new ConfigCommand(),
            new ServiceCommand(),
            new ModuleCommand(),
            new CertCommand(),
            new SentinelCommand(),
            new RegistryCommand(),
            new CaCommand(),
            new HostCommand(),
            new MaintenanceCommand(),
            new ValkeyCommand(),
            new LegacyUpdateCommand(),
        };

        foreach (var command in commands)
        {
            // Every command receives the same provider, which also supplies the error service read
            // after invocation.
            command.SetServiceProvider(services);
            rootCommand.Add(command);
        }

        // Running weltelio with no subcommand shows help.
        rootCommand.SetAction(parseResult => new HelpAction().Invoke(parseResult));

        var errorHandler = services.GetRequiredService<IErrorService>();
        int exitCode = 0;

        bool isVerbose = false;
        try
        {
            var parseResult = rootCommand.Parse(args);
            isVerbose = parseResult.GetValue(verboseOption);
            // Verbosity is applied before Invoke so that process runs and host commands started by
            // subcommands already see it.
            ProcessRunner.Verbose = isVerbose;

            if (isVerbose)
            {
                HostProcess.Trace = (string command) =>
                {
                    Console.Error.WriteLine($"$ {command}");
                };
            }

            exitCode = parseResult.Invoke();
        }
        catch (Exception ex)
        {
            errorHandler.SetExitCode(1);
            errorHandler.LogError(ex);
        }

        // The error service's exit code takes precedence over the value returned by Invoke.
        if (errorHandler.ExitCode > 0)
        {
            if (errorHandler.LastException is null)
            {
                // A nonzero error code with no recorded exception is escalated as an unhandled
                // exception.
                throw new Exception("Unknown error occurred.");
            }

            if (errorHandler.LastException is CliException cliException)
            {
                LogMessage.AsError(isVerbose ? cliException.ToString() : cliException.Message);
            }
            else
            {
                LogMessage.AsError(isVerbose ? errorHandler.LastException!.ToString() : errorHandler.LastException!.Message);
            }

            Environment.Exit(errorHandler.ExitCode);
        }

        // A zero result simply returns from Main.
        if (exitCode != 0)
        {
            Environment.Exit(exitCode);
        }
    }
}
