namespace WelteLio.Shared.Hosts;

public static partial class ServiceUserHome
{
    private const string PasswdFile = "/etc/passwd";

    /// <summary>
    /// Moves the service user's home to <see cref="NewHome"/>: its running services and user manager are
    /// stopped, `usermod -d` re-points the account, the old home's dot-entries move along, the user units and
    /// the system units' `DOTNET_CLI_HOME` are re-pointed, and what was stopped is started again. Refused
    /// while other processes of the user run. Returns whether the home is at <see cref="NewHome"/> now, or
    /// there is no such account to have one.
    /// </summary>
    public static async Task<bool> MoveAsync(Action<string> info, Action<string> warn)
    {
        var line = ReadPasswdLine(warn);
        if (line is null)
        {
            // Without the account nothing lives in the storage root as a home, so nothing holds it back.
            info($"  No {User} user on this host: there is no home to move.");
            return true;
        }

        var (passwdHome, passwdUid) = ParsePasswd(line);
        if (passwdHome is null || passwdUid is not { } uid)
        {
            warn($"  {User}'s line in {PasswdFile} can't be read: its home is left as it is.");
            return false;
        }

        var home = passwdHome.Length > 0 ? Path.TrimEndingDirectorySeparator(passwdHome) : passwdHome;
        if (home == NewHome)
        {
            // Already moved. The directory is still handed to the user and the units re-pointed, which
            // changes nothing after a complete move and finishes one that stopped halfway.
            try
            {
                await EnsureHomeDirectoryAsync(warn);
                await RetargetUserUnitsAsync(EntriesToMove(NewHome));
                await RetargetServiceUnitsAsync();
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                warn($"  {NewHome}: {e.Message}");
            }

            return true;
        }

        var shown = home.Length > 0 ? home : "(none)";
        // Only the storage root's own entries are known to be the account's. A home elsewhere is
        // somebody's choice; an empty or missing one has nothing to move.
        var fromStorageRoot = home == OldHome;
        if (!fromStorageRoot && home.Length > 0 && Directory.Exists(home))
        {
            warn($"  {User}'s home is {home}, not {OldHome}: left as it is (`usermod -d {NewHome} {User}` "
                 + "moves it, its files are then yours to move).");
            return false;
        }

        if (!Environment.IsPrivilegedProcess)
        {
            warn($"  Moving {User}'s home to {NewHome} takes root: it stays {shown}.");
            return false;
        }

        var entries = fromStorageRoot ? EntriesToMove(OldHome) : [];
        // An entry already at the new place is not overwritten; the move is refused before anything
        // is stopped.
        var clashes = entries.Select(name => Path.Combine(NewHome, name)).Where(Exists).ToList();
        if (clashes.Count > 0)
        {
            warn($"  {string.Join(", ", clashes)} already there: {User}'s home stays {shown} - "
                 + $"merge them with their namesakes in {OldHome} by hand.");
            return false;
        }

        var (stopped, manager) = await StopAsync(uid, info, warn);

        var running = await RemainingProcessesAsync(uid);
        if (running.Count > 0)
        {
            warn($"  {User} still runs processes (PID {string.Join(", ", running.Take(10))}{(running.Count > 10 ? ", ..." : "")}): "
                 + $"its home stays {shown} - stop them and run this again.");
            await StartAsync(stopped, manager);
            return false;
        }

        try
        {
            await EnsureHomeDirectoryAsync(warn);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            warn($"  {NewHome}: {e.Message} - {User}'s home stays {shown}.");
            await StartAsync(stopped, manager);
            return false;
        }

        // The account is re-pointed before anything moves: should usermod fail, the old home is still
        // whole.
        var usermod = await HostProcess.RunAsync("usermod", ["-d", NewHome, User]);
        if (!usermod.Success)
        {
            warn($"  usermod -d {NewHome} {User}: {FirstLine(usermod.StandardError)} - its home stays {shown}.");
            await StartAsync(stopped, manager);
            return false;
        }

        var moved = new List<string>();
        foreach (var name in entries)
        {
            var from = Path.Combine(OldHome, name);
            var to = Path.Combine(NewHome, name);
            // mv renames the entry itself, a symlink included, and keeps its owner; -T never moves
            // it into a directory of that name.
            var mv = await HostProcess.RunAsync("mv", ["-T", "--", from, to]);
            if (mv.Success)
            {
                moved.Add(name);
            }
            else
            {
                warn($"  mv {from} {to}: {FirstLine(mv.StandardError)} - move it by hand.");
            }
        }

        try
        {
            await RetargetUserUnitsAsync(moved);
            await RetargetServiceUnitsAsync();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            warn($"  Re-pointing {User}'s units at {NewHome}: {e.Message}");
        }

        info($"  {User}'s home: {shown} -> {NewHome}"
             + (moved.Count > 0 ? $" (moved {string.Join(", ", moved)})" : ""));
        await StartAsync(stopped, manager);
        return true;
    }

    /// <summary>The account's `/etc/passwd` line; null when there is none (or no passwd file).</summary>
    internal static string? PasswdLine() =>
        // The colon keeps an account such as `weltelio2` from matching.
        File.Exists(PasswdFile)
            ? File.ReadLines(PasswdFile).FirstOrDefault(l => l.StartsWith(User + ":", StringComparison.Ordinal))
            : null;

    /// <summary><see cref="PasswdLine"/>, a passwd that can't be read reported and taken as no line.</summary>
    private static string? ReadPasswdLine(Action<string> warn)
    {
        try
        {
            return PasswdLine();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            warn($"  {PasswdFile}: {e.Message}");
            return null;
        }
    }

    /// <summary>
    /// Stops the module services that run as the user and are running, then its user manager; returns the
    /// services stopped and the manager to start again - the one stopped, or the one lingering keeps.
    /// </summary>
    private static async Task<(List<string> Services, string? Manager)> StopAsync(
        int uid, Action<string> info, Action<string> warn)
    {
        var services = new List<string>();
        foreach (var unit in (await WelteLioUnits.ListAsync()).Where(u => !u.Privileged))
        {
            if (await IsActiveAsync(unit.SystemdName))
            {
                services.Add(unit.SystemdName);
            }
        }

        var managerUnit = $"user@{uid}.service";
        var managerActive = await IsActiveAsync(managerUnit);
        var lingering = File.Exists(Path.Combine(LingerDirectory, User));
        if (services.Count > 0 || managerActive)
        {
            info($"  Stopping {string.Join(", ", managerActive ? services.Append(managerUnit) : services)} "
                 + $"while {User}'s home moves - started again afterwards");
        }

        // The services go first, while the rootless Docker they talk to is still up.
        var stopped = new List<string>();
        foreach (var service in services)
        {
            if (await StopUnitAsync($"{service}.service", warn))
            {
                stopped.Add(service);
            }
        }

        if (managerActive)
        {
            await StopUnitAsync(managerUnit, warn);
        }

        return (stopped, managerActive || lingering ? managerUnit : null);
    }

    private static async Task<bool> StopUnitAsync(string unit, Action<string> warn)
    {
        var result = await HostProcess.RunAsync("systemctl", $"--no-ask-password stop {unit}", timeout: TimeSpan.FromMinutes(5));
        if (!result.Success)
        {
            warn($"  systemctl stop {unit}: {FirstLine(result.StandardError)}");
        }

        return result.Success;
    }

    /// <summary>
    /// The user's processes, given a few seconds to end after their units were stopped.
    /// </summary>
    private static async Task<IReadOnlyList<int>> RemainingProcessesAsync(int uid)
    {
        var pids = ProcessesOf(uid);
        for (var attempt = 0; attempt < 10 && pids.Count > 0; attempt++)
        {
            await Task.Delay(TimeSpan.FromMilliseconds(500));
            pids = ProcessesOf(uid);
        }

        return pids;
    }

    private static bool Exists(string path) =>
        File.Exists(path) || Directory.Exists(path) || new FileInfo(path).LinkTarget is not null;

    private static string FirstLine(string text) => text.Trim().Split('\n')[0].Trim();
}
