/*
 * Adds a signature to a policy or order, or signs a policy taken from a YAML draft, then writes
 * the result. IsSignedDocument decides which form the input is in; a draft becomes a "policy"
 * document, and keyrings are refused. Before the prompt, an order is checked for problems and
 * expiry, and the document and its hash are printed, along with any existing signatures. After the
 * user confirms, the key signs. By default, a signed input is overwritten in place, while a draft
 * goes to policy-<serial>.signed.json.
 */
using System.Text.Json;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Services.Sentinel;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Maintenance;

/// <summary>
/// Sign a policy from the administrator's YAML draft, or a signed policy or order - another signature,
/// by an administrator reviewing it.
/// </summary>
public class MaintenanceSignCommand : BaseCommand
{
    private readonly System.CommandLine.Argument<string> _policy;
    private readonly System.CommandLine.Option<string> _key;
    private readonly System.CommandLine.Option<string> _keyring;
    private readonly System.CommandLine.Option<string> _out;

    public MaintenanceSignCommand () : base ("sign", "Sign a policy or an order (a draft, or one signed already: another signature)")
    {
        _policy = new System.CommandLine.Argument<string> ("policy") { Description = "A policy draft (YAML), or a policy or order document to add a signature to" };
        _key = new System.CommandLine.Option<string> ("--key") { Description = "Your signing key (`maintenance key new`)", Required = true };
        _keyring = new System.CommandLine.Option<string> ("--keyring") { Description = "The keyring, to say whether the signatures suffice", DefaultValueFactory = _ => "keyring.json" };
        _out = new System.CommandLine.Option<string> ("--out") { Description = "Where to write the signed document (default: policy-<serial>.signed.json, or the file given)" };

        Add (_policy);
        Add (_key);
        Add (_keyring);
        Add (_out);
        Add (new Options.YesOption ());
    }

    protected override Task ExecuteAsync ()
    {
        var path = ParseResult.GetValue (_policy)!;
        // The file is read here, and for a signed document read and parsed again on the next line.
        var isSigned = IsSignedDocument (path);
        var signed = isSigned ? SignedDocument.Parse (File.ReadAllText (path)) : SignedDocument.Of ("policy", MaintenanceFiles.ReadPolicyDraft (path));

        // A draft always passes this check, since it was just wrapped as a policy; only a signed
        // input can carry another kind.
        if (signed.Kind != "policy" && signed.Kind != "order")
            throw new UserErrorException ($"{path} is a {signed.Kind}: the maintenance root signs it (`maintenance keyring`), not a signing key.");

        var order = signed.Kind == "order";
        var what = order ? "order " + signed.Read<MaintenanceOrder> ().Id : $"policy {signed.Read<MaintenancePolicy> ().Serial}";
        var keyringPath = ParseResult.GetValue (_keyring)!;
        // Without a keyring file, the keyring is null; it is used only for warnings and for
        // printing signature status, never to block signing.
        var keyring = File.Exists (keyringPath) ? MaintenanceFiles.ReadSigned (keyringPath, "keyring").Read<MaintenanceKeyring> () : null;

        if (order)
        {
            var o = signed.Read<MaintenanceOrder> ();

            if (o.Problems () is { Count: > 0 } problems)
                throw new UserErrorException ($"{path}: " + string.Join ("; ", problems) + ".");

            // The check uses the current UTC time, and reaching ExpiresAt exactly counts as
            // expired.
            if (DateTimeOffset.UtcNow >= o.ExpiresAt)
                throw new UserErrorException ($"Order {o.Id} expired at {o.ExpiresAt:yyyy-MM-dd HH:mm} UTC: make a new one (`maintenance order new`).");

            MaintenanceFiles.Print (o);
        }
        else
        {
            MaintenanceFiles.Print (signed.Read<MaintenancePolicy> ());
        }

        MaintenanceFiles.PrintHash (signed);

        // A draft has no signatures yet, so only a signed input lists its existing ones.
        if (isSigned)
            MaintenanceFiles.PrintSignatures (signed, keyring);

        // The prompt comes before the key file is opened, so declining never loads the key.
        Confirm (isSigned ? $"Sign {what} as shown? Compare the hash with the one the Admin UI (or the first signer) shows" : $"Sign {what} as shown?");

        // The using block disposes the key as soon as the single signature is made.
        using (var key = MaintenanceFiles.SigningKey (ParseResult.GetValue (_key)!))
        {
            // Key ids derived from the public keys are compared. A key missing from the keyring
            // only produces a warning, and the signature is still added; without a keyring, no
            // check is made.
            if (keyring is not null && keyring.Keys.All (k => MaintenanceKeys.IdOf (k.PublicKeyPem) != MaintenanceKeys.IdOf (key)))
                LogMessage.AsWarning ($"Key {MaintenanceKeys.IdOf (key)} isn't in keyring {keyring.Serial}: no host counts this signature.");

            signed.Sign (key);
        }

        // For a draft, the kind is always "policy", so reading it as a policy is valid: serial 7
        // gives policy-7.signed.json.
        var output = ParseResult.GetValue (_out) ?? (isSigned ? path : $"policy-{signed.Read<MaintenancePolicy> ().Serial}.signed.json");

        // Writing replaces any existing file; for a signed input with no --out, that means the
        // input itself gains the signature.
        File.WriteAllText (output, signed.ToJson ());

        LogMessage.AsSuccess ($"Signed: {output}");
        // Printed again, so the list now includes the new signature.
        MaintenanceFiles.PrintSignatures (signed, keyring);
        LogMessage.AsInfo ($"Publish it: weltelio maintenance publish {output}");

        return Task.CompletedTask;
    }

    /// <summary>
    /// A YAML draft doesn't start with a brace. Text that doesn't parse as JSON is taken as a draft too.
    /// </summary>
    private static bool IsSignedDocument (string path)
    {
        // Decides between a signed JSON document and a YAML draft by content, not by file
        // extension.
        var text = File.ReadAllText (path);

        try
        {
            // The brace test runs first and short-circuits, so a YAML draft is never parsed as
            // JSON. A JSON document with an empty payload is also treated as a draft.
            return text.TrimStart ().StartsWith ('{') && SignedDocument.Parse (text).Payload.Length > 0;
        }
        catch (JsonException)
        {
            // Only a JsonException marks the text as a draft; any other exception from Parse
            // propagates.
            return false;
        }
    }
}
