/*
 * Holds one module's update outcome and formats it as a single line: Update when Updated is true,
 * else Keep if NewerInstalled is set, else Skip.
 */
namespace WelteLio.CLI.Models;

/// <summary>
/// The outcome of updating a single module
/// </summary>
public class ModuleUpdateResult
{
    public required string Name { get; set; }
    public string? PreviousVersion { get; set; }
    public required string NewVersion { get; set; }
    public bool Updated { get; set; }
    public string? NewerInstalled { get; set; }

    /// <summary>
    /// For example, Name web, no previous version and NewVersion 2.0 give 'Update: web - &gt; 2.0'.
    /// </summary>
    public string FormatMessage()
    {
        if (Updated)
            return $"Update: {Name} {PreviousVersion ?? "-"} > {NewVersion}";

        if (NewerInstalled is null)
            return $"Skip: {Name} {NewVersion}";

        return $"Keep: {Name} {NewVersion} (newer than {NewerInstalled}; --allow-downgrade to go back)";
    }
}
