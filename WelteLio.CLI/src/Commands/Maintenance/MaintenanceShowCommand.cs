/*
 * Parses a signed document from a file and prints it without contacting Sentinel. A keyring is
 * checked against the root key it names itself. A policy or order is printed against a separate
 * keyring file, when that file exists. An order also has its Problems listed as a warning.
 */
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Services.Sentinel;
using WelteLio.Shared.Maintenance;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Maintenance;

/// <summary>
/// Print a keyring, a policy or an order stored in a file - offline, without Sentinel.
/// </summary>
public class MaintenanceShowCommand : BaseCommand
{
    private readonly System.CommandLine.Argument<string> _file;
    private readonly System.CommandLine.Option<string> _keyring;

    public MaintenanceShowCommand () : base ("show", "Show a signed keyring, policy or order, and who signed it")
    {
        _file = new System.CommandLine.Argument<string> ("file") { Description = "A signed keyring, policy or order" };
        // Defaults to keyring.json, resolved against the current directory.
        _keyring = new System.CommandLine.Option<string> ("--keyring") { Description = "The keyring to check a policy's or an order's signatures against", DefaultValueFactory = _ => "keyring.json" };

        Add (_file);
        Add (_keyring);
    }

    protected override Task ExecuteAsync ()
    {
        var path = ParseResult.GetValue (_file)!;
        var signed = SignedDocument.Parse (File.ReadAllText (path));

        if (signed.Kind == "keyring")
        {
            var keyring = signed.Read<MaintenanceKeyring> ();

            MaintenanceFiles.Print (keyring);

            // A keyring is checked only against the root key written inside it; a mismatch is a
            // warning, and the keyring has already been printed.
            if (!signed.IsSignedBy (keyring.RootPublicKeyPem))
                LogMessage.AsWarning ("  Not signed by the maintenance root it names: no host takes it.");

            return Task.CompletedTask;
        }

        if (signed.Kind != "policy" && signed.Kind != "order")
            throw new UserErrorException ($"{path} is a signed {signed.Kind}: no keyring, policy or order.");

        // A missing keyring file is not an error: PrintDocument then gets null in place of a
        // keyring.
        var keyringPath = ParseResult.GetValue (_keyring)!;

        MaintenanceFiles.PrintDocument (signed, File.Exists (keyringPath)
            ? MaintenanceFiles.ReadSigned (keyringPath, "keyring").Read<MaintenanceKeyring> ()
            : null);

        // Only orders are checked for problems here; a policy gets no such check in this command.
        if (signed.Kind == "order" && signed.Read<MaintenanceOrder> ().Problems () is { Count: > 0 } problems)
            LogMessage.AsWarning ("  No host takes it: " + string.Join ("; ", problems));

        return Task.CompletedTask;
    }
}
