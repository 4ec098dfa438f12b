using System.Text.Json;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;

namespace WelteLio.CLI.Services;

/// <summary>
/// The CLI's settings in <c>~/.weltelio/cli.json</c> (camelCase JSON). Read anew on every Load, so
/// a change another command saved is seen at once.
/// </summary>
public class CliConfigService : ICliConfigService
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    private static string ConfigPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".weltelio", "cli.json");

    /// <summary>
    /// A missing or empty file gives a new, empty configuration; an unreadable one is a
    /// configuration error.
    /// </summary>
    public CliConfig Load()
    {
        var path = ConfigPath;
        if (!File.Exists(path))
        {
            return new CliConfig();
        }

        var json = File.ReadAllText(path);
        if (string.IsNullOrWhiteSpace(json))
        {
            return new CliConfig();
        }

        try
        {
            return JsonSerializer.Deserialize<CliConfig>(json, JsonOptions) ?? new CliConfig();
        }
        catch (JsonException ex)
        {
            throw new ConfigurationException($"{path} isn't valid: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Written to a temporary file first and moved into place, so a reader never sees half a file.
    /// </summary>
    public void Save(CliConfig config)
    {
        var path = ConfigPath;
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        var temporary = path + ".tmp";
        File.WriteAllText(temporary, JsonSerializer.Serialize(config, JsonOptions));
        File.Move(temporary, path, overwrite: true);
    }
}
