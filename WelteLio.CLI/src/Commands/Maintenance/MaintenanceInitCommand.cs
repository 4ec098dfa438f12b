using System.CommandLine;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Ca;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Maintenance;

namespace WelteLio.CLI.Commands.Maintenance;

/// <summary>
/// Makes the maintenance root into the root bundle, and the empty first keyring into keyring.json.
/// The root's key is kept encrypted inside that bundle, like the CA's own.
/// </summary>
public class MaintenanceInitCommand : BaseCommand
{
	private readonly Option<string> _bundle;
	private readonly Option<string> _keyring;

	public MaintenanceInitCommand() : base("init", "Create the maintenance root, in the root bundle (on the admin machine)")
	{
		_bundle = new("--bundle") { Description = "The root bundle of `ca init`", DefaultValueFactory = _ => "root-bundle.json" };
		_keyring = new("--keyring") { Description = "Where to write the first keyring", DefaultValueFactory = _ => "keyring.json" };

		Add(_bundle);
		Add(_keyring);
	}

	protected override Task ExecuteAsync()
	{
		// Both paths have defaults, so the null-forgiving reads only assume the parser applied
		// them.
		var bundlePath = ParseResult.GetValue(_bundle)!;
		var keyringPath = ParseResult.GetValue(_keyring)!;

		var bundle = RootBundle.Read(bundlePath);
		// The private key is what is checked: a bundle holding any encrypted root key is refused,
		// whatever its public half says.
		if (bundle.MaintenanceRootKeyPem != null)
		{
			throw new UserErrorException($"{bundlePath} has a maintenance root already ({MaintenanceKeys.FingerprintOf(bundle.MaintenanceRootPublicKeyPem!)}): a second one would leave every host pinned to the first.");
		}

		// Checked before the passphrase prompt and before the bundle is written, so a refusal
		// leaves nothing half made.
		if (File.Exists(keyringPath))
		{
			throw new UserErrorException($"{keyringPath} exists already.");
		}

		var passphrase = Passphrase.Read("Passphrase of the root bundle", false, "WELTELIO_CA_PASSPHRASE");
		// Prove the passphrase against the key it sits on, before anything is written.
		using (CaSignCommand.DecryptOrFail(bundle, passphrase)) { }

		// The root's key is encrypted with the CA's passphrase.
		using var root = MaintenanceKeys.Create();
		// Both halves go into the bundle together; the public half is what later keyrings are
		// compared against.
		bundle.MaintenanceRootKeyPem = MaintenanceKeys.Encrypt(root, passphrase);
		bundle.MaintenanceRootPublicKeyPem = root.ExportSubjectPublicKeyInfoPem();
		// The bundle is written before the keyring: if writing the keyring fails, the root still
		// exists and init refuses a second run.
		bundle.Write(bundlePath);

		// The first keyring is signed by the root and empty.
		var keyring = new MaintenanceKeyring { Serial = 1, RootPublicKeyPem = bundle.MaintenanceRootPublicKeyPem };
		// Serial 1 with no keys: each later change raises the serial by one, so hosts can order
		// keyrings.
		var document = SignedDocument.Of("keyring", keyring);
		document.Sign(root);
		File.WriteAllText(keyringPath, document.ToJson());

		var fingerprint = MaintenanceKeys.FingerprintOf(root);
		LogMessage.AsSuccess($"Maintenance root made, in {bundlePath}; an empty keyring in {keyringPath}.");
		LogMessage.AsInfo($"  Maintenance root fingerprint: {fingerprint}");
		LogMessage.AsInfo("Next:");
		LogMessage.AsInfo($"  where Warden tokens are made:  weltelio config set --maintenance-root {fingerprint}");
		LogMessage.AsInfo("  here, a signing key each:      weltelio maintenance key new --name <you>");
		LogMessage.AsInfo("                                 weltelio maintenance keyring add <you>.pub.pem --name <you>");
		return Task.CompletedTask;
	}
}
