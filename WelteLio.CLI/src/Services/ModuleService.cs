/*
 * Installs, updates, lists and removes modules fetched from a registry, keeping the manifest
 * service in step with what is on disk. Install and update follow the same chain. It picks a
 * version and then chooses the artifact for this host's runtime identifier. It checks that the
 * signed release names that artifact, downloads and checks the archive, and wipes and recreates
 * the module's folder. It extracts the archive with the system tar, makes the executable runnable
 * from weltelio.module.json, secures the modules and records the version and hash. Finally it
 * writes file hashes and, on Linux, refreshes the copies kept for root services. A failure before
 * the folder is wiped leaves the installed module untouched. Listing installed modules reads only
 * the manifest, while listing available ones asks the registry.
 */
using System.Diagnostics;
using System.IO.Compression;
using System.Text.Json;
using System.Formats.Tar;
using WelteLio.CLI.Models;
using WelteLio.CLI.Services;
using WelteLio.Shared.Hosts;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Releases;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Services;

public class ModuleService : IModuleService
{
    /// <summary>
    /// Target folder handed to RootServiceCopies and named in the log lines after a Linux install.
    /// </summary>
    private const string RootServiceDirectory = "/usr/local/libexec/weltelio";

    private readonly IStorageService _storageService;
    private readonly IRegistryService _registryService;
    private readonly IModuleManifestService _manifestService;
    /// <summary>
    /// Holds the signing keys and the unsigned-module switch read by VerifyReleaseAsync; it falls
    /// back to the built-in set when no trust object is passed in.
    /// </summary>
    private readonly ReleaseTrust _trust;

    public ModuleService(IStorageService storageService, IRegistryService registryService, IModuleManifestService manifestService, ReleaseTrust? trust = null)
    {
        _storageService = storageService;
        _registryService = registryService;
        _manifestService = manifestService;
        _trust = trust ?? ReleaseTrust.BuiltIn;
    }

    /// <summary>
    /// Runs before any download and stops the install by throwing InvalidDataException. A missing
    /// signature passes only when the trust settings allow unsigned modules, and then only with a
    /// warning.
    /// </summary>
    private async Task VerifyReleaseAsync(string name, string version, ModuleArtifact artifact)
    {
        var signedManifest = await _registryService.GetReleaseSignatureAsync(name, version);
        if (signedManifest is null)
        {
            if (_trust.AllowUnsigned)
            {
                LogMessage.AsWarning($"{name} {version} carries no release signature - installed anyway (unsigned modules allowed).");
                return;
            }
            throw new InvalidDataException(
                $"{name} {version} carries no release signature: not installed. (For a development build: allowUnsignedModules in ~/.weltelio/cli.json.)");
        }

        ReleaseManifest release;
        try
        {
            // Verify is given the trusted keys with the expected name and version. Any
            // ReleaseSignatureException it throws becomes the same InvalidDataException type as
            // the other refusals, with "Not installed." appended.
            release = ReleaseSignature.Verify(signedManifest, _trust.Keys, name, version);
        }
        catch (ReleaseSignatureException ex)
        {
            throw new InvalidDataException($"{ex.Message} Not installed.");
        }

        // A good signature is not enough on its own: the signed release must also pass Names for
        // this artifact's architecture and hash, or the install stops.
        if (!ReleaseSignature.Names(release, artifact.Architecture, artifact.Sha256Hash))
        {
            throw new InvalidDataException(
                $"The release of {name} {version} doesn't name the archive the Registry offers " +
                $"for {artifact.Architecture ?? "this host"}: not installed.");
        }
    }

    /// <summary>
    /// The archive is checked again here, then tar runs with the arguments built by ModuleArchive.
    /// A non-zero exit code throws IOException carrying tar's stderr text.
    /// </summary>
    private static void ExtractTarGz(string archivePath, string destinationDir)
    {
        ModuleArchive.Check(archivePath);
        var psi = new ProcessStartInfo
        {
            FileName = "tar",
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            UseShellExecute = false,
            CreateNoWindow = true
        };
        // ArgumentList passes each argument as its own item, so paths containing spaces need no
        // quoting.
        foreach (var arg in ModuleArchive.ExtractArguments(archivePath, destinationDir))
        {
            psi.ArgumentList.Add(arg);
        }

        ProcessRunner.Trace(psi);
        using var process = new Process { StartInfo = psi };
        process.Start();
        // stderr is read while stdout is drained, so that neither pipe fills and blocks tar.
        var stderrTask = process.StandardError.ReadToEndAsync();
        process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        if (process.ExitCode != 0)
        {
            throw new IOException($"Failed to extract archive: {stderrTask.Result}");
        }
    }

    /// <summary>
    /// Makes the module's entry program runnable, reading its path relative to the module folder
    /// from the executable field of weltelio.module.json. A missing file, bad JSON or missing
    /// program is only logged, so the install carries on without the permission change.
    /// </summary>
    private async Task FixModuleExecutablePermissionsAsync(string moduleDir)
    {
        // Read the module manifest to get the executable name
        var manifestPath = Path.Combine(moduleDir, "weltelio.module.json");
        if (!File.Exists(manifestPath))
        {
            LogMessage.AsWarning($"weltelio.module.json not found in {moduleDir}, cannot set executable permissions");
            return;
        }

        try
        {
            var json = await File.ReadAllTextAsync(manifestPath);
            var moduleDefinition = JsonSerializer.Deserialize<ModuleDefinition>(json);
            if (moduleDefinition?.Executable == null)
            {
                LogMessage.AsWarning($"weltelio.module.json in {moduleDir} is missing or has invalid 'executable' field");
                return;
            }

            var executablePath = Path.Combine(moduleDir, moduleDefinition.Executable);
            if (File.Exists(executablePath))
            {
                await _storageService.FixExecutablePermissionsAsync(executablePath);
            }
            else
            {
                LogMessage.AsWarning($"Executable '{moduleDefinition.Executable}' not found in {moduleDir}");
            }
        }
        catch (Exception ex)
        {
            LogMessage.AsWarning($"Failed to set executable permissions for module in {moduleDir}: {ex.Message}");
        }
    }

    /// <summary>
    /// Runs after the manifest has been updated, so nothing that fails here undoes the recorded
    /// version. Only IO and access errors from the hash step are caught; other exceptions reach the
    /// caller.
    /// </summary>
    private static async Task AfterInstallAsync(string name, string moduleDirectory)
    {
        try
        {
            ModuleFileHashes.Write(moduleDirectory, ModuleFileHashes.Compute(moduleDirectory));
        }
        catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
        {
            LogMessage.AsWarning($"The file hashes of {name} could not be written (Warden won't compare its files): {ex.Message}");
        }

        // The root-service copies and executor units below are handled only on Linux; on other
        // systems the hash file is the only step after install.
        if (!OperatingSystem.IsLinux())
        {
            return;
        }

        // Services that run as root keep their own copies of the modules.
        var copied = await RootServiceCopies.RefreshAllAsync(
            LogMessage.AsWarning,
            name,
            Path.GetDirectoryName(moduleDirectory),
            RootServiceDirectory);
        // copied holds the names that were refreshed, so the restart hint is logged only when at
        // least one copy was made.
        if (copied.Count > 0)
        {
            LogMessage.AsInfo(
                $"Copied for the services that run as root ({RootServiceDirectory}): {string.Join(", ", copied)} " +
                "- restart them to run the new version");
        }

        // Executor units are refreshed only when the module just installed is one that IsWarden
        // accepts.
        if (!WardenExecutorUnits.IsWarden(name))
        {
            return;
        }

        var refreshed = await WardenExecutorUnits.RefreshAllAsync(
            LogMessage.AsWarning,
            Path.GetDirectoryName(moduleDirectory));
        if (refreshed.Count > 0)
        {
            LogMessage.AsInfo($"Warden's executor refreshed for {string.Join(", ", refreshed)} ({RootServiceDirectory})");
        }
    }

    public async Task<IReadOnlyList<Module>> GetModulesAsync()
    {
        return await GetModulesAsync(includePrerelease: false);
    }

    /// <summary>
    /// Each registry module maps to its latest eligible version. Version is null when
    /// GetLatestVersion finds none, so modules without versions are still listed.
    /// </summary>
    public async Task<IReadOnlyList<Module>> GetModulesAsync(bool includePrerelease)
    {
        var modules = await _registryService.GetModulesAsync();
        return modules.Select(m =>
        {
            var latestVersion = GetLatestVersion(m, includePrerelease);
            return new Module
            {
                Name = m.Name,
                Version = latestVersion?.Version
            };
        }).ToList();
    }

    /// <summary>
    /// An artifact built for this host's runtime identifier wins; otherwise one with a null or
    /// empty architecture is taken as generic. Example: if CurrentRid gives linux-arm64 and the
    /// artifacts are linux-x64 and generic, the generic one is chosen. With only linux-x64, the
    /// exception lists "linux-x64" as available.
    /// </summary>
    private static ModuleArtifact ResolveArtifact(string moduleName, ModuleVersionInfo versionInfo)
    {
        var rid = RidHelper.CurrentRid();
        var artifact = versionInfo.Artifacts.FirstOrDefault(a => a.Architecture == rid)
                       ?? versionInfo.Artifacts.FirstOrDefault(a => string.IsNullOrEmpty(a.Architecture));
        if (artifact == null)
        {
            var available = versionInfo.Artifacts.Count == 0
                ? "none"
                : string.Join(", ", versionInfo.Artifacts.Select(a => a.Architecture ?? "generic"));
            throw new KeyNotFoundException(
                $"Module '{moduleName}' version '{versionInfo.Version}' has no build for this host's architecture ('{rid}'). Available: {available}");
        }

        return artifact;
    }

    /// <summary>
    /// Returns the latest version of a module according to prerelease eligibility:
    /// <paramref name="includePrerelease"/> = <c>false</c> prefers the newest non-prerelease
    /// version and falls back to the newest prerelease only when no stable version exists;
    /// <c>true</c> returns the version with the highest SemVer precedence across stable and
    /// prerelease versions.
    /// </summary>
    private static ModuleVersionInfo? GetLatestVersion(ModuleInfo moduleInfo, bool includePrerelease)
    {
        if (!includePrerelease)
        {
            // Prefer the latest stable (non-prerelease) version; fall back to a prerelease
            // only if no stable version exists.
            var stable = ModuleVersionComparer.Latest(moduleInfo.Versions);
            return stable;
        }
        return ModuleVersionComparer.Newest(moduleInfo.Versions);
    }

    public Task<IReadOnlyList<Module>> GetInstalledModulesAsync()
    {
        // Reads only the local manifest, so a module folder without a manifest entry is not
        // listed, and every entry is reported as installed.
        var manifest = _manifestService.LoadManifest();
        var modules = new List<Module>();
        foreach (var entry in manifest.Modules)
        {
            modules.Add(new Module { Name = entry.Name, Version = entry.Version, IsInstalled = true });
        }
        return Task.FromResult<IReadOnlyList<Module>>(modules);
    }

    /// <summary>
    /// An explicit version is fetched as given, whether it is a prerelease or not; without one,
    /// GetLatestVersion with prereleases excluded picks it. An existing folder of the module is
    /// replaced rather than merged, so files from the previous version do not survive.
    /// </summary>
    public async Task<Module> InstallModuleAsync(string name, string? version = null)
    {
        var moduleDirectory = _storageService.GetModuleDirectory();

        // Resolve which version to install
        ModuleVersionInfo versionInfo;
        if (version != null)
        {
            var specific = await _registryService.GetModuleVersionAsync(name, version);
            versionInfo = specific ?? throw new KeyNotFoundException($"Module '{name}' version '{version}' not found in Registry.");
        }
        else
        {
            var moduleInfo = await _registryService.GetModuleAsync(name) ?? throw new KeyNotFoundException($"Module '{name}' not found in Registry.");
            // A default install provisions stable software: never a prerelease.
            var latest = GetLatestVersion(moduleInfo, includePrerelease: false);
            versionInfo = latest ?? throw new KeyNotFoundException($"No versions available for module '{name}'.");
        }

        var artifact = ResolveArtifact(name, versionInfo);
        await VerifyReleaseAsync(name, versionInfo.Version, artifact);

        var tempFile = await _registryService.DownloadModuleVersionAsync(
            name, versionInfo.Version, artifact.Architecture, artifact.Sha256Hash);

        // The download is checked before the existing module folder is deleted, so a rejected
        // archive leaves the installed copy in place.
        ModuleArchive.Check(tempFile);

        // Extract to module directory
        var moduleDir = new DirectoryInfo(Path.Combine(moduleDirectory.FullName, name));
        if (moduleDir.Exists)
        {
            moduleDir.Delete(recursive: true);
        }
        moduleDir.Create();

        ExtractTarGz(tempFile, moduleDir.FullName);
        await FixModuleExecutablePermissionsAsync(moduleDir.FullName);
        await _storageService.SecureModulesAsync();

        // The manifest records the artifact's hash with the version, and it is written only after
        // extraction has succeeded.
        await _manifestService.AddOrUpdateModuleAsync(name, versionInfo.Version, artifact.Sha256Hash);
        await AfterInstallAsync(name, moduleDir.FullName);

        return new Module
        {
            Name = name,
            Version = versionInfo.Version
        };
    }

    /// <summary>
    /// Unlike install, a requested version is matched by exact string against the module's listed
    /// versions, so "1.2" does not match "1.2.0". There are three outcomes. If the chosen version
    /// equals the installed one, Updated is false. If the registry's latest is lower and neither
    /// version nor allowDowngrade was given, the installed version is kept and reported. Otherwise
    /// the module is reinstalled through the same chain as InstallModuleAsync.
    /// </summary>
    public async Task<ModuleUpdateResult> UpdateModuleAsync(string name, bool includePrerelease = false, string? version = null, bool allowDowngrade = false)
    {
        var moduleInfo = await _registryService.GetModuleAsync(name) ?? throw new KeyNotFoundException($"Module '{name}' not found in Registry.");

        ModuleVersionInfo latestVersion;
        if (version != null)
        {
            var specific = moduleInfo.Versions.FirstOrDefault(v => v.Version == version);
            latestVersion = specific ?? throw new KeyNotFoundException($"Module '{name}' version '{version}' not found in Registry.");
        }
        else
        {
            latestVersion = GetLatestVersion(moduleInfo, includePrerelease) ?? throw new KeyNotFoundException($"No versions available for module '{name}'.");
        }

        var installedModule = _manifestService.GetModule(name);
        var installedVersion = installedModule?.Version;
        // A module missing from the manifest gives null here, so it skips the downgrade check
        // below and is installed.
        if (installedVersion == latestVersion.Version)
        {
            return new ModuleUpdateResult { Name = name, PreviousVersion = installedVersion, NewVersion = latestVersion.Version, Updated = false };
        }

        // A default update never changes software behind the operator's back: if the Registry's
        // latest version is OLDER than what's installed (e.g. a yanked-latest or unpublished-patch
        // scenario), refuse the downgrade by default and report the installed version unchanged.
        // The operator opts into a rollback explicitly with `--version X --allow-downgrade`.
        if (version == null && !allowDowngrade && installedVersion != null
            && ModuleVersionComparer.Instance.Compare(installedVersion, latestVersion.Version) > 0)
        {
            // Example: installed is 2.1.0 and the registry's latest is 2.0.3, so Compare is
            // positive. PreviousVersion and NewVersion both stay 2.1.0, and NewerInstalled carries
            // 2.0.3.
            return new ModuleUpdateResult
            {
                Name = name,
                PreviousVersion = installedVersion,
                NewVersion = installedVersion,
                Updated = false,
                NewerInstalled = latestVersion.Version
            };
        }

        var moduleDirectory = _storageService.GetModuleDirectory();

        var artifact = ResolveArtifact(name, latestVersion);
        await VerifyReleaseAsync(name, latestVersion.Version, artifact);

        var tempFile = await _registryService.DownloadModuleVersionAsync(
            name, latestVersion.Version, artifact.Architecture, artifact.Sha256Hash);

        ModuleArchive.Check(tempFile);

        var moduleDir = new DirectoryInfo(Path.Combine(moduleDirectory.FullName, name));
        if (moduleDir.Exists)
        {
            moduleDir.Delete(recursive: true);
        }
        moduleDir.Create();

        ExtractTarGz(tempFile, moduleDir.FullName);
        await FixModuleExecutablePermissionsAsync(moduleDir.FullName);
        await _storageService.SecureModulesAsync();

        await _manifestService.AddOrUpdateModuleAsync(name, latestVersion.Version, artifact.Sha256Hash);
        await AfterInstallAsync(name, moduleDir.FullName);

        return new ModuleUpdateResult { Name = name, PreviousVersion = installedVersion, NewVersion = latestVersion.Version, Updated = true };
    }

    /// <summary>
    /// Updates each manifest entry in turn, and one failure does not stop the rest. The same
    /// version and allowDowngrade values are applied to every module. The returned list holds the
    /// names that threw, and it is empty when all succeeded or nothing is installed.
    /// </summary>
    public async Task<IReadOnlyList<string>> UpdateAllModulesAsync(bool includePrerelease = false, string? version = null, bool allowDowngrade = false)
    {
        var manifest = _manifestService.LoadManifest();
        // The names are copied into a list first, because each update saves the manifest whose
        // Modules list the loop would otherwise be walking.
        var moduleNames = manifest.Modules.Select(m => m.Name).ToList();

        if (moduleNames.Count == 0)
        {
            LogMessage.AsInfo("No modules installed to update.");
            return Array.Empty<string>();
        }

        var failedModules = new List<string>();
        foreach (var moduleName in moduleNames)
        {
            try
            {
                var result = await UpdateModuleAsync(moduleName, includePrerelease, version, allowDowngrade);
                if (result.Updated)
                {
                    LogMessage.AsSuccess(result.FormatMessage());
                }
                else
                {
                    LogMessage.AsInfo(result.FormatMessage());
                }
            }
            catch (Exception ex)
            {
                LogMessage.AsError($"Failed to update module '{moduleName}': {ex.Message}");
                failedModules.Add(moduleName);
            }
        }
        return failedModules;
    }

    /// <summary>
    /// Removes the module's folder if it exists, and its manifest entry in either case. A name with
    /// neither still causes a manifest save.
    /// </summary>
    public async Task DeleteModuleAsync(string name)
    {
        var moduleDirectory = _storageService.GetModuleDirectory();
        var moduleDir = Path.Combine(moduleDirectory.FullName, name);

        if (Directory.Exists(moduleDir))
        {
            Directory.Delete(moduleDir, recursive: true);
        }

        await _manifestService.RemoveModuleAsync(name);
    }

    public async Task DeleteModuleAsync(string name, string version)
    {
        var moduleDirectory = _storageService.GetModuleDirectory();
        var moduleDir = Path.Combine(moduleDirectory.FullName, name);

        if (Directory.Exists(moduleDir))
        {
            Directory.Delete(moduleDir, recursive: true);
        }

        await _manifestService.RemoveModuleAsync(name);
    }
}
