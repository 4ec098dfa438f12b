using System.CommandLine;
using System.Security.Cryptography;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared;
using WelteLio.Shared.Certificates;

namespace WelteLio.CLI.Commands.Ca;

/// <summary>
/// `ca init` - creates the root of a new environment's CA. This runs on an admin
/// machine, once, with no Sentinel instance involved: an environment exists the
/// moment this command succeeded, and signing Sentinel's intermediate afterwards
/// is just another recurring offline act. A second root would split the
/// environment, which is why the command refuses to overwrite an existing one -
/// the root key only leaves this machine inside the bundle, encrypted under a
/// passphrase.
/// </summary>
public class CaInitCommand : BaseCommand
{
    private readonly Option<string> _out;

    public CaInitCommand() : base("init", "Create the root of a new environment's CA (on an admin machine)")
    {
        _out = new Option<string>("--out")
        {
            Description = "Where to write the root bundle",
            DefaultValueFactory = _ => "root-bundle.json"
        };
        Add(_out);
    }

    protected override Task ExecuteAsync()
    {
        // The path is made absolute first, so both the existence check and the printed messages
        // refer to the same file regardless of the working directory.
        var outPath = Path.GetFullPath(ParseResult.GetValue(_out)!);
        // Refuses to overwrite an existing bundle, which would otherwise silently replace the root
        // and its key.
        if (File.Exists(outPath))
        {
            throw new UserErrorException($"{outPath} exists already - a second root would split the environment. Remove it first if that is what you mean.");
        }

        // The passphrase is read and confirmed before the costly RSA 4096 key generation, so a
        // mismatch or a too-short passphrase fails fast.
        var passphrase = Passphrase.Read("Passphrase for the root key", confirm: true);

        LogMessage.AsInfo("Creating the root (RSA 4096, 20 years) ...");
        var (root, rootKey) = CaBuilder.CreateRoot("WelteLio Root CA");

        using (root)
        using (rootKey)
        {
            var bundle = new RootBundle
            {
                RootCertificatePem = root.ExportCertificatePem(),
                EncryptedRootKeyPem = CaBuilder.EncryptKey(rootKey, passphrase),
                Fingerprint = CaFingerprint.Of(root),
                BreakGlassToken = Microsoft.IdentityModel.Tokens.Base64UrlEncoder.Encode(
                    System.Security.Cryptography.RandomNumberGenerator.GetBytes(32))
            };

            // The bundle is written while the root and its key are still undisposed; the key
            // leaves memory only in encrypted form.
            bundle.Write(outPath);

            LogMessage.AsSuccess($"Root bundle written to {outPath}");
            LogMessage.AsInfo($"  Root fingerprint: {bundle.Fingerprint}");
            LogMessage.AsWarning("  Keep the bundle offline (a password manager, an encrypted USB stick) - not on any server.");
            LogMessage.AsWarning("  It holds the root key and the break-glass administrator token; the passphrase is all that protects them.");
            LogMessage.AsInfo("Next, on the Sentinel host: `weltelio sentinel init` prints a CSR for Sentinel's intermediate;");
            LogMessage.AsInfo($"sign it here with `weltelio ca sign <csr> --bundle {Path.GetFileName(outPath)} --domain internal`.");
        }

        return Task.CompletedTask;
    }
}
