/*
 * Reads a signed keyring, policy or order from a file, prints it, and sends it to Sentinel through
 * ISentinelClient. The switch on the document's kind picks what to print, whether to ask for
 * confirmation, and the success text. Any other kind stops with a user error before anything is
 * sent. A refusal from Sentinel becomes a system error carrying Sentinel's response.
 */
using System.Text.Json;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Services.Sentinel;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Maintenance;

public class MaintenancePublishCommand : BaseCommand
{
    private readonly System.CommandLine.Argument<string> _file;

    public MaintenancePublishCommand () : base ("publish", "Hand a signed keyring, policy or order to Sentinel, for the Wardens")
    {
        _file = new System.CommandLine.Argument<string> ("file") { Description = "The signed keyring, policy or order" };

        Add (_file);
        Add (new Options.YesOption ());
    }

    protected override async Task ExecuteAsync ()
    {
        var path = ParseResult.GetValue (_file)!;

        // Signatures are not checked here; the parsed document is sent as it stands.
        var signed = SignedDocument.Parse (File.ReadAllText (path));
        string success;

        switch (signed.Kind)
        {
            case "policy":
                var policy = signed.Read<MaintenancePolicy> ();

                MaintenanceFiles.Print (policy);
                // FirstOrDefault with ?. means a policy with no groups prints an empty group name
                // instead of throwing.
                Confirm ($"Publish policy {policy.Serial}? Group {policy.Groups.FirstOrDefault ()?.Name} takes it at its Warden's next round");
                success = "The policy is published: the Wardens fetch it within their report interval (15 min).";
                break;

            case "order":
                var order = signed.Read<MaintenanceOrder> ();

                MaintenanceFiles.Print (order);
                // The hash is shown next to the order, so it can be matched against the hash the
                // signers compared.
                MaintenanceFiles.PrintHash (signed);
                Confirm ($"Publish order {order.Id}? {string.Join (", ", order.Hosts)} carry it out within a minute");
                success = $"Order {order.Id} is published: its hosts fetch it within a minute (warden:orderPollSeconds) - `weltelio maintenance status` shows what became of it.";
                break;

            // Unlike a policy or order, a keyring is printed and then sent without a Confirm
            // prompt.
            case "keyring":
                MaintenanceFiles.Print (signed.Read<MaintenanceKeyring> ());
                success = "The keyring is published: the Wardens fetch it within their report interval (15 min).";
                break;

            default:
                throw new UserErrorException ($"{path} is neither a signed keyring, nor a signed policy, nor a signed order.");
        }

        // The send happens only once the kind is known and the prompt, where there is one, has
        // passed.
        var (ok, response) = await GetRequiredService<ISentinelClient> ().PutMaintenanceDocumentAsync (signed);

        if (!ok)
            throw new SystemErrorException ($"Sentinel refused the {signed.Kind}: {response}");

        LogMessage.AsSuccess (success);
    }
}
