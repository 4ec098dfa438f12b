// Stand-in Registry's mirror of its upstream Registry (upstream: url and token of registry.yaml).
// When the modules are listed, or one is asked for that the data folder lacks, it asks the upstream
// (the same API, X-Api-Token) and copies each version the folder doesn't hold yet: the archives,
// each checked against the SHA-256 the upstream lists, and release.json. With trusted keys, a
// version is copied only when its release verifies with one of them and names every archive. An
// upstream that can't be reached leaves the folder as it is.
using System.Net.Http.Json;
using System.Text.Json;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Releases;

namespace WelteLio.Stubs.Registry;

public sealed class Mirror(string upstream, string token, IReadOnlyList<string> trustedKeys, string data)
{
    private readonly HttpClient _http = new()
    {
        BaseAddress = new Uri(upstream.Trim().TrimEnd('/') + "/"),
        DefaultRequestHeaders = { { "X-Api-Token", token } },
    };

    // One copy at a time, so two requests never copy the same version.
    private readonly SemaphoreSlim _gate = new(1, 1);

    /// <summary>Copies the new versions of every module the upstream lists.</summary>
    public Task SyncAllAsync() => SyncAsync(async () => await _http.GetFromJsonAsync<List<ModuleInfo>>("api/Modules") ?? []);

    /// <summary>Copies the new versions of one module, when the upstream has it.</summary>
    public Task SyncAsync(string module) => SyncAsync(async () =>
    {
        using var response = await _http.GetAsync($"api/Modules/{Uri.EscapeDataString(module)}");
        return response.IsSuccessStatusCode && await response.Content.ReadFromJsonAsync<ModuleInfo>() is { } info
            ? [info]
            : [];
    });

    private async Task SyncAsync(Func<Task<List<ModuleInfo>>> ask)
    {
        await _gate.WaitAsync();
        try
        {
            foreach (var module in await ask())
            foreach (var version in module.Versions)
            {
                if (version.Artifacts.Count > 0 && PlainName(module.Name) && PlainName(version.Version)
                    && !Directory.Exists(Path.Combine(data, module.Name, version.Version)))
                    await CopyAsync(module.Name, version);
            }
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or IOException
                                   or UnauthorizedAccessException)
        {
            Console.Error.WriteLine($"Mirror: {upstream}: {e.Message}");
        }
        finally
        {
            _gate.Release();
        }
    }

    private async Task CopyAsync(string module, ModuleVersionInfo version)
    {
        var api = $"api/Modules/{Uri.EscapeDataString(module)}/{Uri.EscapeDataString(version.Version)}";
        using var signatureResponse = await _http.GetAsync(api + "/signature");
        var signature = signatureResponse.IsSuccessStatusCode ? await signatureResponse.Content.ReadAsStringAsync() : null;
        ReleaseManifest? release = null;
        if (trustedKeys.Count > 0)
        {
            try
            {
                release = ReleaseSignature.Verify(
                    (signature is null ? null : JsonSerializer.Deserialize<SignedReleaseManifest>(signature))
                        ?? throw new ReleaseSignatureException($"{module} {version.Version} has no release signature."),
                    trustedKeys, module, version.Version);
            }
            catch (ReleaseSignatureException e)
            {
                Console.Error.WriteLine($"Mirror: not copied: {e.Message}");
                return;
            }
        }

        // Filled beside the modules, then moved into place whole; it holds no version folder, so
        // the listing never shows it.
        var incoming = Directory.CreateDirectory(Path.Combine(data, $".incoming-{Guid.NewGuid():N}")).FullName;
        try
        {
            foreach (var artifact in version.Artifacts)
            {
                if (artifact.Architecture is { } architecture && !PlainName(architecture))
                    return;
                var query = artifact.Architecture is null ? "" : $"?architecture={Uri.EscapeDataString(artifact.Architecture)}";
                var archive = new FileInfo(Path.Combine(incoming, (artifact.Architecture ?? ModuleFolder.Generic) + ".tar.gz"));
                using (var response = await _http.GetAsync(api + "/download" + query))
                {
                    response.EnsureSuccessStatusCode();
                    await using var file = archive.Create();
                    await response.Content.CopyToAsync(file);
                }

                var sha256 = ModuleFolder.Sha256(archive);
                if (!string.Equals(sha256, artifact.Sha256Hash, StringComparison.OrdinalIgnoreCase)
                    || (release is not null && !ReleaseSignature.Names(release, artifact.Architecture, sha256)))
                {
                    Console.Error.WriteLine($"Mirror: not copied: {module} {version.Version}: the archive for {artifact.Architecture ?? ModuleFolder.Generic} doesn't match its hash or release.");
                    return;
                }
            }

            if (signature is not null)
                await File.WriteAllTextAsync(Path.Combine(incoming, ModuleFolder.SignatureFile), signature);
            Directory.CreateDirectory(Path.Combine(data, module));
            Directory.Move(incoming, Path.Combine(data, module, version.Version));
        }
        finally
        {
            if (Directory.Exists(incoming)) Directory.Delete(incoming, true);
        }
    }

    // A name from the upstream becomes a folder or file name here only when it is one plain name.
    private static bool PlainName(string name) =>
        name.Length > 0 && name is not ("." or "..") && Path.GetFileName(name) == name;
}
