/*
 * Provides the key command with one subcommand, new, which makes a maintenance signing key pair.
 * The private half is encrypted with a passphrase and written as an owner-only file. The public
 * half is written in plain PEM beside it, and the printed hint passes that public file to keyring
 * add.
 */
using System.CommandLine;
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Ca;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared;
using WelteLio.Shared.Maintenance;

namespace WelteLio.CLI.Commands.Maintenance;

/// <summary>Signing keys of administrators.</summary>
public class MaintenanceKeyCommand : BaseCommand
{
	public MaintenanceKeyCommand() : base("key", "Signing keys of administrators")
	{
		Add(new NewKey());
	}

	/// <summary>Makes a signing key: the private half stays here, encrypted - the public half goes into the keyring.</summary>
	private sealed class NewKey : BaseCommand
	{
		private readonly Option<string> _name;
		private readonly Option<string> _out;

		public NewKey() : base("new", "Create a signing key (encrypted; its public half goes into the keyring)")
		{
			_name = new("--name") { Description = "Whose key it is, e.g. alice", Required = true };
			_out = new("--out") { Description = "Where to write it (default: <name>.key.pem, and <name>.pub.pem beside it)" };

			Add(_name);
			Add(_out);
		}

		protected override Task ExecuteAsync()
		{
			var name = ParseResult.GetValue(_name)!.Trim();
			// Without --out the key goes to <name>.key.pem in the current directory. With --out
			// keys/a.pem the public half becomes keys/<name>.pub.pem, named by --name and not by
			// --out.
			var output = Path.GetFullPath(ParseResult.GetValue(_out) ?? $"{name}.key.pem");
			var publicKeyPath = Path.Combine(Path.GetDirectoryName(output)!, $"{name}.pub.pem");
			// Only the private file is checked here; an existing public file of that name is
			// overwritten.
			if (File.Exists(output))
			{
				throw new UserErrorException($"{output} exists already.");
			}

			var passphrase = Passphrase.Read($"Passphrase for {name}'s signing key", true, "WELTELIO_MAINTENANCE_PASSPHRASE");

			using var key = MaintenanceKeys.Create();
			OwnerOnlyFile.WriteAllText(output, MaintenanceKeys.Encrypt(key, passphrase));
			File.WriteAllText(publicKeyPath, key.ExportSubjectPublicKeyInfoPem());

			LogMessage.AsSuccess($"Signing key {MaintenanceKeys.IdOf(key)} for {name}: {output} (encrypted), its public half {publicKeyPath}");
			LogMessage.AsInfo($"  Into the keyring, where the root bundle is: weltelio maintenance keyring add {Path.GetFileName(publicKeyPath)} --name {name}");
			return Task.CompletedTask;
		}
	}
}
