using System.Text.RegularExpressions;

namespace WelteLio.Shared.Hosts;

/// <summary>
/// WelteLio's own systemd services - one unit per module, named <c>weltelio-&lt;module&gt;.service</c> -
/// and Warden's root executor units (<c>WardenExecutorUnits</c>,
/// <c>weltelio-&lt;module&gt;-executor.service</c> + <c>.path</c>), which are not module services.
/// </summary>
public static class WelteLioUnits
{
    public const string Prefix = "weltelio-";
    public const string ExecutorSuffix = "-executor";   // Warden's executor units - not a module service
    public const string UnitDirectory = "/etc/systemd/system";

    /// <summary>
    /// Ties a unit to a catalog module explicitly - a service's own module directory is not necessarily the
    /// same as its name.
    /// </summary>
    public const string ModuleKey = "X-WelteLio-Module";

    /// <summary>Whether a unit file name is a module's service - never Warden's root executor or WelteLio's own host rules.</summary>
    public static bool IsService(string unitFileName) =>
        unitFileName.StartsWith(Prefix, StringComparison.Ordinal)
        && unitFileName.EndsWith(".service", StringComparison.Ordinal)
        && unitFileName is not "weltelio-firewall.service" and not "weltelio-container-egress.service" and not "weltelio-browser-egress.service"    // WelteLio's own host rules
        && !unitFileName[..^".service".Length].EndsWith(ExecutorSuffix, StringComparison.Ordinal);

    /// <summary>
    /// The WelteLio services this host carries, read from their own unit definitions.
    /// </summary>
    public static async Task<IReadOnlyList<WelteLioUnit>> ListAsync()
    {
        List<WelteLioUnit> units = new();
        // A host without a systemd unit directory has no services, so an empty list is returned.
        if (!Directory.Exists(UnitDirectory)) return units;
        // The glob already narrows to weltelio units; Order keeps the listing stable between runs,
        // and IsService then drops executor and host-rule units.
        foreach (string path in Directory.GetFiles(UnitDirectory, "weltelio-*.service").Order())
        {
            string file = Path.GetFileName(path);
            if (!IsService(file)) continue;
            // For "weltelio-warden.service" this gives "warden", the name used for the systemd name
            // and the executor's unit name.
            string name = file[Prefix.Length..^".service".Length];
            string text = await File.ReadAllTextAsync(path);
            units.Add(Parse(name, text));
        }
        return units;
    }

    /// <summary>Pure, so it is testable without a host's unit directory.</summary>
    public static WelteLioUnit Parse(string name, string unitText)
    {
        string? module = ModuleOf(unitText);
        // Only the first --config argument counts; a unit without one gets a null config path.
        Match config = Regex.Match(unitText, @"--config\s+(\S+)");
        // A plain substring test, so any User=root anywhere in the text marks the unit privileged.
        bool privileged = unitText.Contains("User=root", StringComparison.Ordinal);
        bool canBind = unitText.Contains("CAP_NET_BIND_SERVICE", StringComparison.Ordinal);
        return new WelteLioUnit(name, module, config.Success ? config.Groups[1].Value : null, privileged, canBind);
    }

    /// <summary>
    /// A unit's own catalog module: the explicit <see cref="ModuleKey"/> line when present, otherwise the
    /// module directory in its <c>WorkingDirectory</c> (not necessarily the service's own name - see
    /// <see cref="ModuleKey"/>).
    /// </summary>
    public static string? ModuleOf(string unitText)
    {
        // The key line must hold a single path-free token with nothing after it but trailing
        // blanks or a CR, so CRLF files still match.
        Match keyed = Regex.Match(unitText, $@"^{ModuleKey}=([^/\s]+)[ \t]*\r?$", RegexOptions.Multiline);
        if (keyed.Success) return keyed.Groups[1].Value;
        // The fallback takes only the first directory under the modules path, whatever lies deeper
        // in WorkingDirectory.
        Match directory = Regex.Match(unitText, @"^WorkingDirectory=/var/lib/weltelio/modules/([^/\s]+)", RegexOptions.Multiline);
        return directory.Success ? directory.Groups[1].Value : null;
    }

    /// <summary>The unit file of a module's service.</summary>
    public static string RenderService(string name, string module, string executablePath, string workingDirectory,
        string configPath, bool privileged, bool allowNetBind) =>
        // A privileged service gets the bind and admin capabilities; any other one only the bind capability,
        // and only when it asks for it.
        $"""
[Unit]
Description=WelteLio Service: {name}
After=network.target
{ModuleKey}={module}

[Service]
Type=simple
User={(privileged ? "root" : "weltelio")}
Group={(privileged ? "root" : "weltelio")}
WorkingDirectory={workingDirectory}
ExecStart={executablePath} --config {configPath}{(privileged ? "\nAmbientCapabilities=CAP_NET_BIND_SERVICE CAP_SYS_ADMIN" : allowNetBind ? "\nAmbientCapabilities=CAP_NET_BIND_SERVICE" : "")}
Restart=always
RestartSec=5
Environment=DOTNET_ROOT=/usr/share/dotnet
Environment=DOTNET_CLI_HOME={(privileged ? "/root/.dotnet" : "/var/lib/weltelio/home/.dotnet")}
Environment=PATH=/usr/share/dotnet:/usr/local/bin:/usr/bin:/bin:/usr/lib/dotnet
Environment=ASPNETCORE_ENVIRONMENT=Production

[Install]
WantedBy=multi-user.target

""";

    /// <summary>Active WelteLio services on this host, by their systemd unit name.</summary>
    public static async Task<IReadOnlyList<string>> ActiveAsync()
    {
        List<string> active = new();
        foreach (WelteLioUnit unit in await ListAsync())
        {
            // One systemctl call per unit; any state other than exactly "active", including
            // activating, is left out.
            HostProcessResult state = await HostProcess.RunAsync("systemctl", $"is-active {unit.SystemdName}");
            if (state.StandardOutput.Trim() == "active") active.Add(unit.SystemdName);
        }
        return active;
    }
}
