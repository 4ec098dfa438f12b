/*
 * Manages the keyring file, which lists the signing keys and the quorum they must reach. The add,
 * remove and quorum subcommands all go through Change. Change reads the signed keyring and refuses
 * it unless it verifies against the root public key it names and that root matches the bundle's.
 * It then applies the edit, raises the serial, signs with the bundle's root key and rewrites the
 * file. Show only reads and prints, warning when the signature does not verify. Offline keys
 * arrive as PEM files; passkeys arrive as key requests checked by WebAuthn.VerifyRegistration and
 * confirmed by fingerprint.
 */
using System.CommandLine;
using System.Text.Json;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.Shared;
using WelteLio.Shared.Maintenance;

namespace WelteLio.CLI.Commands.Maintenance;

/// <summary>
/// The keyring: who signs, and how many of them must - offline keys, and (with <c>--webauthn</c>) passkeys.
/// </summary>
public class MaintenanceKeyringCommand : BaseCommand
{
	public MaintenanceKeyringCommand() : base("keyring", "Who may sign policies: add, remove, quorum, show")
	{
		Add(new AddKey());
		Add(new Remove());
		Add(new Quorum());
		Add(new Show());
	}

	private static Option<string> KeyringOption() => new("--keyring") { Description = "The keyring file", DefaultValueFactory = _ => "keyring.json" };
	private static Option<string> BundleOption() => new("--bundle") { Description = "The root bundle with the maintenance root", DefaultValueFactory = _ => "root-bundle.json" };

	/// <summary>Reads the keyring, changes it, signs it anew (a new serial), writes it back.</summary>
	private static void Change(string keyringPath, string bundlePath, Action<MaintenanceKeyring> change)
	{
		var signed = MaintenanceFiles.ReadSigned(keyringPath, "keyring");
		var keyring = signed.Read<MaintenanceKeyring>();
		// This is checked before the bundle is read, so a keyring whose signature fails stops
		// here.
		if (!signed.IsSignedBy(keyring.RootPublicKeyPem))
		{
			throw new UserErrorException($"{keyringPath} is not signed by the maintenance root it names: edited by hand? Nothing changed.");
		}
		var (bundle, root) = MaintenanceFiles.RootKey(bundlePath);
		using (root)
		{
			// A keyring that verifies may still belong to another root; comparing fingerprints
			// keeps this bundle's key from re-signing it.
			if (MaintenanceKeys.FingerprintOf(keyring.RootPublicKeyPem) != MaintenanceKeys.FingerprintOf(root))
			{
				throw new UserErrorException($"{keyringPath} is of another maintenance root than {bundlePath}'s.");
			}

			// The edit runs before the serial, time and signature change and before anything is
			// written, so an edit that throws leaves the file as it was. Example: a keyring at
			// serial 3 is written back at serial 4.
			change(keyring);
			keyring.Serial += 1;
			keyring.IssuedAt = DateTimeOffset.UtcNow;
			// This is taken from the bundle; its fingerprint equals the one checked above.
			keyring.RootPublicKeyPem = bundle.MaintenanceRootPublicKeyPem;

			var document = SignedDocument.Of("keyring", keyring);
			document.Sign(root);
			File.WriteAllText(keyringPath, document.ToJson());
		}

		// This is printed after the using block, so the root key is already disposed.
		MaintenanceFiles.Print(keyring);
		LogMessage.AsInfo($"Publish it: weltelio maintenance publish {keyringPath}");
	}

	private sealed class AddKey : BaseCommand
	{
		private readonly Argument<string> _publicKey;
		private readonly Option<string> _webauthn;
		private readonly Option<string> _name;
		private readonly Option<string> _owner;
		private readonly Option<string> _keyring;
		private readonly Option<string> _bundle;

		public AddKey() : base("add", "Add a signing key: an offline key, or a passkey (--webauthn)")
		{
			// The argument is optional at parse time because a passkey brings its key in the
			// request; OfflineKey demands it when --webauthn is absent.
			_publicKey = new("public-key") { Description = "The .pub.pem `maintenance key new` wrote", Arity = ArgumentArity.ZeroOrOne };
			_webauthn = new("--webauthn") { Description = "A passkey's key request, as the Admin UI's Keyring view exports it" };
			_name = new("--name") { Description = "The key's name, unique in the keyring (a passkey: its request's name unless given)" };
			_owner = new("--owner") { Description = "Whose key it is, where that isn't its name: a quorum counts people, not keys" };
			_keyring = KeyringOption();
			_bundle = BundleOption();

			Add(_publicKey);
			Add(_webauthn);
			Add(_name);
			Add(_owner);
			Add(_keyring);
			Add(_bundle);
			Add(new YesOption());
		}

		protected override Task ExecuteAsync()
		{
			var request = ParseResult.GetValue(_webauthn);

			// The new key's id is the identity that every comparison below, and removal, goes by.
			// An offline key arrives as a PEM file, a passkey inside its key request.
			var key = request != null ? Passkey(request) : OfflineKey();
			var id = key.Id;

			Change(ParseResult.GetValue(_keyring)!, ParseResult.GetValue(_bundle)!, keyring =>
			{
				// Ids are recomputed from each stored PEM rather than read from the stored Id, so
				// a key counts as present by its public key alone.
				if (keyring.Keys.Any(k => MaintenanceKeys.IdOf(k.PublicKeyPem) == id))
				{
					throw new UserErrorException($"Key {id} is in the keyring already.");
				}
				// Two keys of one name would make every count under that name ambiguous: one name, one key.
				if (keyring.Keys.Any(k => k.Name == key.Name))
				{
					throw new UserErrorException($"The keyring has a key named {key.Name} already: one name, one key (--owner says whose it is).");
				}
				// OfflineKey sets no credential id, so this check applies only to keys that carry
				// one.
				var credential = key.CredentialId;
				if (credential != null && keyring.Keys.Any(k => k.CredentialId == credential))
				{
					throw new UserErrorException("That passkey is in the keyring already.");
				}
				keyring.Keys.Add(key);
			});
			return Task.CompletedTask;
		}

		/// <summary>An offline key: its public half, as `maintenance key new` wrote it.</summary>
		private MaintenanceKey OfflineKey()
		{
			var pemPath = ParseResult.GetValue(_publicKey) ?? throw new UserErrorException("Name the public key (.pub.pem), or a passkey's request with --webauthn.");
			var name = ParseResult.GetValue(_name);
			// An offline key has no request to take a name from, so --name is required here.
			if (string.IsNullOrWhiteSpace(name))
			{
				throw new UserErrorException("--name: whose key it is.");
			}

			var pem = File.ReadAllText(pemPath);
			// The imported key serves only to derive the id and is disposed on return; the stored
			// PEM is the text of the file.
			using var publicKey = WebAuthn.ImportP256(pem) ?? throw new UserErrorException("That is no P-256 public key.");
			// The PEM is trimmed and ends in a single newline; a blank --owner is stored as null.
			return new MaintenanceKey
			{
				Id = MaintenanceKeys.IdOf(publicKey),
				Name = name.Trim(),
				Owner = ParseResult.GetValue(_owner)?.Trim() is { Length: > 0 } owner ? owner : null,
				PublicKeyPem = pem.Trim() + "\n",
			};
		}

		/// <summary>A passkey: checked through <see cref="WebAuthn.VerifyRegistration"/>, its fingerprint shown to confirm.</summary>
		private MaintenanceKey Passkey(string requestPath)
		{
			if (ParseResult.GetValue(_publicKey) != null)
			{
				throw new UserErrorException("A passkey's public key is in its request: give --webauthn alone.");
			}

			MaintenanceKeyRequest request;
			try
			{
				// Deserialize yields null for a file holding JSON null, which is reported as
				// empty; malformed JSON becomes a user error below.
				request = JsonSerializer.Deserialize<MaintenanceKeyRequest>(File.ReadAllText(requestPath))
					?? throw new UserErrorException($"{requestPath} is empty.");
			}
			catch (JsonException e)
			{
				throw new UserErrorException($"{requestPath} is no key request: {e.Message}");
			}

			// A name or owner given here overrides the request's.
			if (ParseResult.GetValue(_name) is { Length: > 0 } name)
			{
				// These values are written into the request before VerifyRegistration reads it.
				request.Name = name;
			}
			if (ParseResult.GetValue(_owner) is { Length: > 0 } owner)
			{
				request.Owner = owner;
			}

			MaintenanceKey key;
			try
			{
				// Only MaintenanceSignatureException is turned into a user error; other exceptions
				// pass through.
				key = WebAuthn.VerifyRegistration(request);
			}
			catch (MaintenanceSignatureException e)
			{
				throw new UserErrorException($"{requestPath}: {e.Message}");
			}

			LogMessage.AsInfo($"Passkey {key.Name} of {key.Owner}, registered {request.RequestedAt:yyyy-MM-dd HH:mm} UTC");
			LogMessage.AsInfo($"  For {key.Origin} (RP id {key.RpId}); its signatures count from that origin only");
			// The fingerprint is shown before the confirmation, so the operator can compare it
			// with its owner's.
			LogMessage.AsWarning($"  Fingerprint {MaintenanceKeys.FingerprintOf(key.PublicKeyPem)}");
			LogMessage.AsInfo("  The Admin UI showed its owner this fingerprint when it was registered - compare it with them, not with the file.");
			Confirm($"Add the passkey of {key.Owner} to the keyring?");
			return key;
		}
	}

	private sealed class Remove : BaseCommand
	{
		private readonly Argument<string> _key;
		private readonly Option<string> _keyring;
		private readonly Option<string> _bundle;

		public Remove() : base("remove", "Remove a signing key (its signatures count no more)")
		{
			_key = new("key") { Description = "The key's id or name" };
			_keyring = KeyringOption();
			_bundle = BundleOption();

			Add(_key);
			Add(_keyring);
			Add(_bundle);
		}

		protected override Task ExecuteAsync()
		{
			var key = ParseResult.GetValue(_key)!;

			Change(ParseResult.GetValue(_keyring)!, ParseResult.GetValue(_bundle)!, keyring =>
			{
				// A key matches by name or by an id recomputed from its PEM. Removing none throws,
				// so Change writes nothing and the serial stays.
				if (keyring.Keys.RemoveAll(k => k.Name == key || MaintenanceKeys.IdOf(k.PublicKeyPem) == key) == 0)
				{
					throw new UserErrorException($"No key '{key}' in the keyring.");
				}
			});
			return Task.CompletedTask;
		}
	}

	private sealed class Quorum : BaseCommand
	{
		private readonly Argument<int> _count;
		private readonly Option<string> _keyring;
		private readonly Option<string> _bundle;

		public Quorum() : base("quorum", "How many signatures a policy that sets hardening needs (1 for a single administrator)")
		{
			_count = new("signatures") { Description = "How many keys must sign a policy that sets hardening" };
			_keyring = KeyringOption();
			_bundle = BundleOption();

			Add(_count);
			Add(_keyring);
			Add(_bundle);
		}

		protected override Task ExecuteAsync()
		{
			var count = ParseResult.GetValue(_count);
			// This is checked before Change, so an invalid count never reads or rewrites the
			// keyring. Zero or a negative count is refused.
			if (count < 1)
			{
				throw new UserErrorException("A quorum is 1 at least.");
			}

			Change(ParseResult.GetValue(_keyring)!, ParseResult.GetValue(_bundle)!, keyring =>
			{
				// A quorum above the number of keys is stored anyway, with a warning; the
				// comparison counts keys, not owners.
				if (count > keyring.Keys.Count)
				{
					LogMessage.AsWarning($"The keyring has {keyring.Keys.Count} key(s): no policy that sets hardening can be signed until it has {count}.");
				}
				keyring.Quorum = count;
			});
			return Task.CompletedTask;
		}
	}

	private sealed class Show : BaseCommand
	{
		public Show() : base("show", "Show the keyring")
		{
			_keyring = KeyringOption();
			Add(_keyring);
		}

		private readonly Option<string> _keyring;

		protected override Task ExecuteAsync()
		{
			var document = MaintenanceFiles.ReadSigned(ParseResult.GetValue(_keyring)!, "keyring");
			var keyring = document.Read<MaintenanceKeyring>();
			MaintenanceFiles.Print(keyring);

			// Show prints before checking and never reads the bundle, so a failed signature only
			// warns; it does not stop the command.
			if (!document.IsSignedBy(keyring.RootPublicKeyPem))
			{
				LogMessage.AsWarning("  Not signed by the maintenance root it names: no host takes it.");
			}
			return Task.CompletedTask;
		}
	}
}
