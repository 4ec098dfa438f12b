using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Services;
using WelteLio.Shared.Hosts;

namespace WelteLio.CLI.Commands.Host;

/// <summary>
/// Fix ownership and permissions on WelteLio storage directories.
/// Usage: weltelio host fix-permissions
/// </summary>
public class FixPermissionsCommand : BaseCommand
{
    public FixPermissionsCommand()
        : base("fix-permissions", "Fix ownership and permissions on WelteLio directories")
    { }

    protected override async Task ExecuteAsync()
    {
        LogMessage.AsInfo("Fixing permissions for WelteLio directories...");

        // The returned flag decides whether the data root falls back to root:root and whether it
        // is named in the final root-owned report.
        bool storageIsRoots = await StorageLayout.ApplyAsync(LogMessage.AsInfo, LogMessage.AsWarning);

        // What each unit sets up at runtime gets its ownership record restored too, so the
        // sweep below stops ignoring it.
        IReadOnlyList<WelteLioUnit> units = await WelteLioUnits.ListAsync();
        IReadOnlyList<string> rootOwned = HostOwnership.RootOwned(units, path => File.Exists(path) ? File.ReadAllText(path) : null);

        IStorageService storage = GetRequiredService<IStorageService>();

        string data = "/var/lib/weltelio";

        // Each directory, and the mode it should carry.
        (string dir, HostFileModes.Root root, string fallbackOwner)[] directories =
        [
            ("/etc/weltelio", HostFileModes.Root.Config, "root:root"),
            (data, HostFileModes.Root.Data, storageIsRoots ? "root:root" : "weltelio:weltelio"),
        ];

        foreach ((string dir, HostFileModes.Root root, string fallbackOwner) in directories)
        {
            if (!Directory.Exists(dir))
            {
                LogMessage.AsWarning($"Directory {dir} does not exist, skipping.");
                continue;
            }
            // A failure in one directory is logged and the loop moves on, so the other directory
            // is still fixed.
            try
            {
                LogMessage.AsInfo($"Setting permissions for {dir}...");

                // Only the top directory itself is set here, not recursively. Everything beneath
                // it is assigned by the owner walk, so a recursive call would overwrite the
                // subtrees that must keep their own owners.
                await storage.FixOwnershipAsync(dir, fallbackOwner, recursive: false);

                // A rebuilt unit can leave what it owns under one of these, and a `darkroom` that
                // cannot write to `darkroom-cache` comes back as "Exited (0)" with no reason given.
                string[] serviceOwned = root == HostFileModes.Root.Data
                    ? ["/var/lib/weltelio/home"]
                    : [];

                // Only for the data root: every subtree StorageLayout leaves as it is, except
                // home, is passed to the walk so it keeps its own owner. Home is left out here
                // because it is already listed as service-owned.
                string[] heldBack = root == HostFileModes.Root.Data
                    ? [.. StorageLayout.LeftAsTheyAre.Where(p => p != "home").Select(p => Path.Combine(dir, p))]
                    : [];

                // Stops before anything held out of the walk.
                IEnumerable<(string path, string owner, bool recursive)> owners =
                    HostOwnership.OwnersUnder(dir, rootOwned, serviceOwned, heldBack);

                foreach ((string path, string owner, bool recursive) in owners)
                    await storage.FixOwnershipAsync(path, owner, recursive);

                // Mode only, ownership above: each line is one directory's job and stops there.
                int changed = HostFileModes.Apply(root, dir, message => LogMessage.AsWarning($"chmod: {message}"));

                LogMessage.AsSuccess($"Permissions fixed for {dir} ({changed} changed)");
            }
            catch (Exception ex)
            {
                LogMessage.AsError($"Failed to fix permissions for {dir}: {ex.Message}");
            }
        }

        // This runs once after both directories, even if one of them was missing or failed.
        await storage.SecureModulesAsync();

        // Named on their own line, because a pile of config under `/<dir>/<unit>/` is root's and
        // reads as if another unit had been missed. Existing paths only.
        List<string> rootsTree = rootOwned.Where(p => File.Exists(p) || Directory.Exists(p)).ToList();

        // When storage is root's, the data root itself is listed first, ahead of the paths found
        // by the sweep.
        if (storageIsRoots)
            rootsTree.Insert(0, data);

        // Nothing is printed when no root-owned path exists.
        if (rootsTree.Count > 0)
        {
            LogMessage.AsInfo($"Root's: {string.Join(", ", rootsTree)}");
        }

        LogMessage.AsSuccess("Permission fix complete.");
    }
}
