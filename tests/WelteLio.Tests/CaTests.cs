/*
 * Tests the `weltelio ca` commands. Each test runs the CLI in a fresh AdminFolder and calls `ca
 * init` first, then inspects the files it writes: root-bundle.json is read with RootBundle.Read
 * and intermediate-bundle.json with IntermediateBundle.Read. The signing test writes a CSR into
 * the folder the way `sentinel init` would. The refusal test changes the CA passphrase only after
 * init, so the root key already exists under the right one.
 */
using System.Security.Cryptography.X509Certificates;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;

namespace WelteLio.Tests;

/// <summary>An admin machine: the CLI run in an empty folder of its own, with both passphrases in the environment.</summary>
internal sealed class AdminFolder : IDisposable
{
    /// <summary>
    /// Public so tests can decrypt the root key with the same passphrase the CLI read from
    /// WELTELIO_CA_PASSPHRASE.
    /// </summary>
    public const string CaPassphrase = "correct horse battery";
    public const string KeyPassphrase = "maintenance staple 1";

    public Cli Cli { get; } = new();
    public string Folder { get; }

    public AdminFolder()
    {
        // The folder lies inside Cli.Home, so Cli.Dispose deleting that home also removes it and
        // AdminFolder needs no cleanup of its own.
        Folder = Directory.CreateDirectory(Path.Combine(Cli.Home, "admin")).FullName;
        // Relative file names given to commands, such as "root-bundle.json", resolve against this
        // folder, the same one PathOf builds paths in.
        Cli.WorkingDirectory = Folder;
        Cli.Variables["WELTELIO_CA_PASSPHRASE"] = CaPassphrase;
        Cli.Variables["WELTELIO_MAINTENANCE_PASSPHRASE"] = KeyPassphrase;
    }

    public string PathOf(string name) => Path.Combine(Folder, name);

    public (int ExitCode, string Output, string Error) Run(params string[] args) => Cli.Run(args);

    /// <summary>Runs a command that must succeed; returns what it printed.</summary>
    public string Ok(params string[] args)
    {
        var (code, output, error) = Cli.Run(args);
        // The failure message holds the command line, the exit code, then error and output, so a
        // failing setup step shows what went wrong.
        Assert.True(code == 0, $"weltelio {string.Join(' ', args)} exited {code}: {error}{output}");
        return output;
    }

    public void Dispose() => Cli.Dispose();
}

public class CaTests
{
    [Fact]
    public void InitWritesTheRootBundleAndPrintsItsFingerprint()
    {
        using var admin = new AdminFolder();
        var output = admin.Ok("ca", "init");

        var bundle = RootBundle.Read(admin.PathOf("root-bundle.json"));
        using var root = X509Certificate2.CreateFromPem(bundle.RootCertificatePem);
        // The stored fingerprint must equal one recomputed from the PEM certificate, not merely be
        // present.
        Assert.Equal(CaFingerprint.Of(root), bundle.Fingerprint);
        Assert.Contains("Root fingerprint: " + bundle.Fingerprint, output);
        Assert.NotEmpty(bundle.BreakGlassToken);
        // Decrypting with the CA passphrase and comparing SubjectPublicKeyInfo shows the encrypted
        // key is the root certificate's own key.
        using var key = CaBuilder.DecryptKey(bundle.EncryptedRootKeyPem, AdminFolder.CaPassphrase);
        Assert.Equal(root.GetRSAPublicKey()!.ExportSubjectPublicKeyInfo(), key.ExportSubjectPublicKeyInfo());

        // A second init in the same folder must stop with exit code 1 instead of replacing the
        // existing root.
        var (code, _, error) = admin.Run("ca", "init");
        Assert.Equal(1, code);
        Assert.Contains("exists already", error);
    }

    [Fact]
    public void SignIssuesAnIntermediateThatChainsToTheRoot()
    {
        using var admin = new AdminFolder();
        admin.Ok("ca", "init");
        // The CSR as `sentinel init` writes it.
        var (intermediateKey, csr) = CaBuilder.CreateIntermediateRequest("WelteLio Sentinel CA");
        using (intermediateKey) File.WriteAllText(admin.PathOf("sentinel-intermediate.csr"), csr);

        admin.Ok("ca", "sign", "sentinel-intermediate.csr", "--domain", "internal", "--bundle", "root-bundle.json");

        var rootBundle = RootBundle.Read(admin.PathOf("root-bundle.json"));
        var signed = IntermediateBundle.Read(admin.PathOf("intermediate-bundle.json"));
        using var root = X509Certificate2.CreateFromPem(rootBundle.RootCertificatePem);
        using var intermediate = X509Certificate2.CreateFromPem(signed.IntermediateCertificatePem);
        // ValidateAgainstCa's failure text becomes the assertion message.
        Assert.True(CertificateChainValidator.ValidateAgainstCa(intermediate, root, out var failure), failure);
        Assert.Equal(rootBundle.Fingerprint, signed.RootFingerprint);
        // The single `--domain` value must come back as the intermediate's only permitted domain;
        // the `!` assumes name constraints are present.
        Assert.Equal(["internal"], CaBuilder.PermittedNames(intermediate)!.Value.Domains);
        // The signed bundle carries only a hash of the root's break-glass token, computed the same
        // way IntermediateBundle.HashToken does.
        Assert.Equal(IntermediateBundle.HashToken(rootBundle.BreakGlassToken), signed.BreakGlassTokenHash);
    }

    [Fact]
    public void RotateBreakGlassGivesANewToken()
    {
        using var admin = new AdminFolder();
        admin.Ok("ca", "init");
        var before = RootBundle.Read(admin.PathOf("root-bundle.json")).BreakGlassToken;

        var output = admin.Ok("ca", "rotate-break-glass");

        var after = RootBundle.Read(admin.PathOf("root-bundle.json")).BreakGlassToken;
        Assert.NotEqual(before, after);
        // Only the hash of the new token is looked for in the output.
        Assert.Contains(IntermediateBundle.HashToken(after), output);
    }

    [Fact]
    public void AWrongPassphraseIsRefusedAndChangesNothing()
    {
        using var admin = new AdminFolder();
        admin.Ok("ca", "init");
        var before = File.ReadAllText(admin.PathOf("root-bundle.json"));
        var (intermediateKey, csr) = CaBuilder.CreateIntermediateRequest("WelteLio Sentinel CA");
        using (intermediateKey) File.WriteAllText(admin.PathOf("sentinel-intermediate.csr"), csr);
        // init already encrypted the root key with the right passphrase, so from here every
        // command needing the key must fail to decrypt it.
        admin.Cli.Variables["WELTELIO_CA_PASSPHRASE"] = "not the passphrase";

        var rotate = admin.Run("ca", "rotate-break-glass");
        var sign = admin.Run("ca", "sign", "sentinel-intermediate.csr", "--domain", "internal");

        Assert.Equal(1, rotate.ExitCode);
        Assert.Contains("Wrong passphrase for the root key.", rotate.Error);
        // A byte-for-byte equal bundle shows the refused rotation wrote nothing.
        Assert.Equal(before, File.ReadAllText(admin.PathOf("root-bundle.json")));
        Assert.Equal(1, sign.ExitCode);
        Assert.Contains("Wrong passphrase for the root key.", sign.Error);
        Assert.False(File.Exists(admin.PathOf("intermediate-bundle.json")));
    }
}
