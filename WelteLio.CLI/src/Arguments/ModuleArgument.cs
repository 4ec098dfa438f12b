using System.CommandLine;

namespace WelteLio.CLI.Arguments;

/// <summary>
/// A module, optionally pinned to a version - "sentinel" or "sentinel@2026.11.1".
/// Parsed later by the commands, which turn a malformed value into a readable
/// error rather than a parser message.
/// </summary>
public class ModuleArgument : Argument<string>
{
    public ModuleArgument() : base("module")
    {
        Description = "The module, optionally with a version: sentinel, or sentinel@2026.11.1";
    }

    public static (string Name, string? Version) Parse(string value)
    {
        var marker = value.IndexOf('@');
        if (marker < 0)
        {
            // Without '@' an empty or blank value is returned as an empty name and not rejected
            // here.
            return (value.Trim().ToLowerInvariant(), null);
        }

        var name = value[..marker].Trim().ToLowerInvariant();
        var version = value[(marker + 1)..].Trim();
        if (name.Length == 0 || version.Length == 0)
        {
            throw new Exceptions.UserErrorException($"'{value}' isn't a module: expected <name> or <name>@<version>.");
        }

        return (name, version);
    }
}
