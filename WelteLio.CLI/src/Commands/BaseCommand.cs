using System.CommandLine;
using System.CommandLine.Help;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.DependencyInjection;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Extensions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands;

/// <summary>
/// Base of every CLI command: runs <see cref="ExecuteAsync"/> as the command's action and hands
/// what it throws to <see cref="IErrorService"/>, which Program reads for the message and the
/// exit code.
/// </summary>
public abstract class BaseCommand : Command
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
        Converters = { new JsonStringEnumConverter() },
    };

    private IServiceProvider? _serviceProvider;

    protected BaseCommand(string name, string? description = null)
        : base(name, description)
    {
        SetAction(async (parseResult, cancellationToken) =>
        {
            ParseResult = parseResult;
            try
            {
                await ExecuteAsync();
                return 0;
            }
            catch (Exception ex)
            {
                // Without the error service nobody would print the error, so it goes on to
                // System.CommandLine's own handler.
                var errors = GetService<IErrorService>();
                if (errors is null)
                {
                    throw;
                }

                var exitCode = ex is CliException cliException ? cliException.ExitCode : 1;
                errors.LogError(ex);
                errors.SetExitCode(exitCode);
                return exitCode;
            }
        });
    }

    /// <summary>
    /// The parse result of the current invocation; set just before <see cref="ExecuteAsync"/>.
    /// </summary>
    protected ParseResult ParseResult { get; private set; } = null!;

    /// <summary>
    /// True when the command has an <c>-o/--output</c> option and it was given as <c>json</c>.
    /// </summary>
    protected bool JsonOutput
    {
        get
        {
            var output = Options.OfType<OutputOption>().FirstOrDefault()
                ?? Options.OfType<Option<string>>().FirstOrDefault(o => o.Name == "--output");
            return output is not null
                && string.Equals(ParseResult?.GetValue(output), "json", StringComparison.OrdinalIgnoreCase);
        }
    }

    /// <summary>
    /// Sets the provider for this command and every BaseCommand below it. Subcommands added later
    /// find it through their parents.
    /// </summary>
    public void SetServiceProvider(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        foreach (var subcommand in Subcommands.OfType<BaseCommand>())
        {
            subcommand.SetServiceProvider(serviceProvider);
        }
    }

    protected T GetRequiredService<T>() where T : notnull
    {
        var provider = FindServiceProvider()
            ?? throw new InvalidOperationException($"No service provider was set for the command '{Name}'.");
        return provider.GetRequiredService<T>();
    }

    protected T? GetService<T>() => FindServiceProvider() is { } provider ? provider.GetService<T>() : default;

    /// <summary>
    /// The value of the option or argument of type <typeparamref name="TSymbol"/>; the same lookup
    /// as <see cref="Extensions.ParseResultExtensions"/>, but using the instance this command holds.
    /// </summary>
    protected TValue? GetValue<TValue, TSymbol>() where TSymbol : Symbol
    {
        return FindSymbol<TSymbol>() switch
        {
            Option<TValue> option => ParseResult.GetValue(option),
            Argument<TValue> argument => ParseResult.GetValue(argument),
            { } symbol => ParseResult.GetValue<TValue>(symbol.Name),
            // Not on this command: the name lookup reports the symbol as missing.
            null => ParseResult.GetValue<TValue, TSymbol>(),
        };
    }

    protected TValue GetRequiredValue<TValue, TSymbol>() where TSymbol : Symbol
    {
        return FindSymbol<TSymbol>() switch
        {
            Option<TValue> option => ParseResult.GetRequiredValue(option),
            Argument<TValue> argument => ParseResult.GetRequiredValue(argument),
            { } symbol => ParseResult.GetRequiredValue<TValue>(symbol.Name),
            null => ParseResult.GetRequiredValue<TValue, TSymbol>(),
        };
    }

    /// <summary>
    /// The value of the name-like argument of type <typeparamref name="TArgument"/> (a service, a
    /// hostname, a module, a token role...).
    /// </summary>
    protected string GetName<TArgument>() where TArgument : Argument<string>
    {
        return GetValue<string, TArgument>()!;
    }

    /// <summary>
    /// Writes <paramref name="value"/> to stdout as indented camelCase JSON, enums as names.
    /// </summary>
    protected void WriteJson(object? value)
    {
        Console.Out.WriteLine(JsonSerializer.Serialize(value, JsonOptions));
    }

    /// <summary>
    /// Asks a y/N question. Returns when <c>--yes</c> was given or the answer is yes; otherwise
    /// throws, so nothing after it runs. Without a terminal to ask on it fails instead of waiting.
    /// </summary>
    protected void Confirm(string question)
    {
        var yes = Options.OfType<YesOption>().FirstOrDefault();
        if (yes is not null && ParseResult.GetValue(yes))
        {
            return;
        }

        if (Console.IsInputRedirected)
        {
            throw new UserErrorException($"{question} Nobody can answer here: pass --yes to go ahead.");
        }

        Console.Write($"{question} [y/N] ");
        var answer = Console.ReadLine()?.Trim();
        if (!string.Equals(answer, "y", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(answer, "yes", StringComparison.OrdinalIgnoreCase))
        {
            throw new UserErrorException("Cancelled: not confirmed.");
        }
    }

    /// <summary>
    /// The command's work. By default it shows the command's help, which is what a group of
    /// subcommands does when called on its own.
    /// </summary>
    protected virtual Task ExecuteAsync()
    {
        new HelpAction().Invoke(ParseResult);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Adds as subcommands every concrete BaseCommand with a public parameterless constructor that
    /// derives from <paramref name="baseType"/> (which may be an open generic such as
    /// <c>ResourceGetCommand&lt;&gt;</c>). One whose name is already taken here (by this command,
    /// a subcommand or an option) is skipped: the parser refuses two symbols with one name.
    /// </summary>
    protected void UseAutodiscoverCommands(Type baseType)
    {
        var types = baseType.Assembly.GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false, ContainsGenericParameters: false }
                && t != GetType()
                && typeof(BaseCommand).IsAssignableFrom(t)
                && t.GetConstructor(Type.EmptyTypes) is not null
                && DerivesFrom(t, baseType))
            .OrderBy(t => t.FullName, StringComparer.Ordinal);

        foreach (var type in types)
        {
            var command = (BaseCommand)Activator.CreateInstance(type)!;
            var taken = new[] { Name }.Concat(Aliases)
                .Concat(Subcommands.SelectMany(c => c.Aliases.Append(c.Name)))
                .Concat(Options.SelectMany(o => o.Aliases.Append(o.Name)));
            if (command.Aliases.Append(command.Name).Intersect(taken).Any())
            {
                continue;
            }

            Add(command);
        }
    }

    private static bool DerivesFrom(Type type, Type baseType)
    {
        for (var current = type.BaseType; current is not null; current = current.BaseType)
        {
            var candidate = baseType.IsGenericTypeDefinition && current.IsGenericType
                ? current.GetGenericTypeDefinition()
                : current;
            if (candidate == baseType)
            {
                return true;
            }
        }

        return false;
    }

    private IServiceProvider? FindServiceProvider()
    {
        return _serviceProvider
            ?? Parents.OfType<BaseCommand>().Select(p => p.FindServiceProvider()).FirstOrDefault(p => p is not null);
    }

    /// <summary>
    /// The symbol of type <typeparamref name="TSymbol"/> on this command, or a recursive option of
    /// a command above it.
    /// </summary>
    private TSymbol? FindSymbol<TSymbol>() where TSymbol : Symbol
    {
        var own = Options.OfType<TSymbol>().Concat(Arguments.OfType<TSymbol>()).FirstOrDefault();
        if (own is not null)
        {
            return own;
        }

        for (var result = ParseResult?.CommandResult.Parent as System.CommandLine.Parsing.CommandResult;
             result is not null;
             result = result.Parent as System.CommandLine.Parsing.CommandResult)
        {
            var inherited = result.Command.Options.Where(o => o.Recursive).OfType<TSymbol>().FirstOrDefault();
            if (inherited is not null)
            {
                return inherited;
            }
        }

        return null;
    }
}
