// Stand-in Registry's `sign` sub-command: writes a version's release.json, the release manifest
// (module, version, each archive's architecture and SHA-256) signed with an ECDSA P-256 key, as
// the CLI's ReleaseSignature.Verify reads it.
using System.Security.Cryptography;
using System.Text.Json;
using WelteLio.Shared.Releases;

namespace WelteLio.Stubs.Registry;

public static class ReleaseSigner
{
    /// <summary><c>--data --module --version --key</c> (a PEM file); returns the path written.</summary>
    public static string Run(ILookup<string, string> options) =>
        Sign(Program.Required(options, "--data"), Program.Required(options, "--module"),
            Program.Required(options, "--version"), File.ReadAllText(Program.Required(options, "--key")));

    /// <summary>Signs the archives now in the version's folder with this private key.</summary>
    public static string Sign(string data, string module, string version, string privateKeyPem)
    {
        var folder = new DirectoryInfo(Path.Combine(data, module, version));
        var archives = folder.Exists ? ModuleFolder.Archives(folder).ToList() : [];
        if (archives.Count == 0)
            throw new ArgumentException($"No archive (<architecture>.tar.gz) in {folder.FullName}.");

        var manifest = new ReleaseManifest
        {
            Module = module,
            Version = version,
            Artifacts = archives
                .Select(a => new ReleaseArtifact { Architecture = a.Architecture, Sha256 = ModuleFolder.Sha256(a.File) })
                .ToList(),
        };
        var payload = JsonSerializer.SerializeToUtf8Bytes(manifest);

        using var key = ECDsa.Create();
        key.ImportFromPem(privateKeyPem);
        if (key.KeySize != 256)
            throw new ArgumentException("A release key is an ECDSA P-256 key.");

        var signed = new SignedReleaseManifest
        {
            Manifest = Convert.ToBase64String(payload),
            Signature = Convert.ToBase64String(
                key.SignData(payload, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence)),
        };
        var path = Path.Combine(folder.FullName, ModuleFolder.SignatureFile);
        File.WriteAllText(path, JsonSerializer.Serialize(signed));
        return path;
    }
}
