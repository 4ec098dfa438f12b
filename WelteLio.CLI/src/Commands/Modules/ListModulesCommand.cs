/*
 * Lists modules as a bordered text table. GetResourcesAsync always reads the installed modules and
 * caches them by name. With --available it fetches the Registry catalog instead, honouring the
 * prerelease option, and marks each entry as installed or not. DisplayResources reads the same
 * flag and the cache, so it depends on GetResourcesAsync having run first. It then adds an
 * Installed column that shows the local version.
 */
using System.CommandLine;
using System.Text;
using System.Text.Json;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;

namespace WelteLio.CLI.Commands.Modules;

public class ListModulesCommand : ResourceGetCommand<Module>
{
    private readonly Option<bool> _available = new("--available") { Description = "What the Registry offers instead: the catalog a host picks from (`module install <name>[@version]`)" };

    /// <summary>
    /// Filled by GetResourcesAsync and read by DisplayResources. Modules without a name are left
    /// out. Two installed modules with the same name would make ToDictionary throw.
    /// </summary>
    private Dictionary<string, Module> _installed = new();

    public ListModulesCommand() : base("list", "List the modules on this host, or what the Registry offers", "Modules", new PrereleaseOption())
    {
        Add(_available);
    }

    protected override async Task<IReadOnlyList<Module>> GetResourcesAsync()
    {
        IModuleService moduleService = GetRequiredService<IModuleService>();

        IReadOnlyList<Module> installed = await moduleService.GetInstalledModulesAsync();

        _installed = installed.Where(m => m.Name != null).ToDictionary(m => m.Name!, m => m);

        // Without --available, the installed list is returned as it is, and IsInstalled is left
        // unset.
        if (!ParseResult.GetValue(_available))
            return installed;

        IReadOnlyList<Module> modules = await moduleService.GetModulesAsync(GetValue<bool, PrereleaseOption>());

        // Matches by name only: a catalog entry counts as installed whatever version is on the
        // host.
        foreach (Module module in modules)
            module.IsInstalled = module.Name != null && _installed.ContainsKey(module.Name);

        return modules;
    }

    protected override void DisplayResources(IReadOnlyList<Module> modules)
    {
        if (modules.Count == 0)
        {
            LogMessage.AsWarning(ParseResult.GetValue(_available)
                ? "The Registry offers no modules."
                : "No modules on this host - `weltelio module list --available` shows what the Registry offers.");
            return;
        }

        bool availableView = ParseResult.GetValue(_available);

        string[] headers = availableView ? ["Name", "Version", "Installed"] : ["Name", "Version"];

        // The third column holds the installed version, or stays empty if the module is absent.
        // For example, catalog foo 2.0 with foo 1.3 installed gives the row foo | 2.0 | 1.3.
        List<string[]> rows = modules.Select(m => availableView
            ? new[] { m.Name ?? "", m.Version ?? "", m.Name != null && _installed.TryGetValue(m.Name, out Module? installed) ? installed.Version ?? "" : "" }
            : new[] { m.Name ?? "", m.Version ?? "" }).ToList();

        // Each column is as wide as its header or its longest cell. For "Name" with "core" and
        // "registry", that is 8. rows is never empty here, because of the Count == 0 return above.
        int[] widths = headers.Select((header, i) => Math.Max(header.Length, rows.Max(r => r[i].Length))).ToArray();

        // Two extra dashes per column cover the space on each side of a cell: width 8 gives 10
        // dashes.
        string separator = "+" + string.Join("+", widths.Select(w => new string('-', w + 2))) + "+";

        string Format(IReadOnlyList<string> cells) => "| " + string.Join(" | ", cells.Select((c, i) => c.PadRight(widths[i]))) + " |";

        StringBuilder output = new();
        output.AppendLine(separator);
        output.AppendLine(Format(headers));
        output.AppendLine(separator);
        foreach (string[] row in rows)
            output.AppendLine(Format(row));
        output.AppendLine(separator);

        LogMessage.AsInfo(output.ToString());
    }

    /// <summary>
    /// Does nothing: this command produces output only through DisplayResources.
    /// </summary>
    protected override void DisplayResource(Module resource) { }
}
