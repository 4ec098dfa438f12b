/*
 * Asks the user to confirm, then asks Sentinel to revoke every token and the registration of one
 * service id. It reports success only when Sentinel returns true.
 */
using System.CommandLine;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.Shared.Services.Sentinel;
using Logger = Bellemex.Toolbox.Logging.LogMessage;

namespace WelteLio.CLI.Commands.Sentinel;

/// <summary>Revokes a service's tokens so it can't act, or register again, until it's re-enrolled (as an administrator).</summary>
public class SentinelRevokeCommand : BaseCommand
{
    public SentinelRevokeCommand() : base("revoke", "Revoke every token of a service and its registration")
    {
        Argument<string> id = new("service-id") { Description = "The service's id (as `sentinel services` shows it)" };
        _id = id;
        Add(_id);
        Add(new YesOption());
    }

    private readonly Argument<string> _id;

    protected override async Task ExecuteAsync()
    {
        string id = ParseResult.GetValue(_id)!;
        // A blank or whitespace-only id is rejected before the prompt and before any call to
        // Sentinel.
        if (string.IsNullOrWhiteSpace(id))
            throw new UserErrorException("A service id is required.");

        Confirm($"Revoke every token of service {id} and its registration (it enrolls again only with a new token)?");

        ISentinelClient sentinel = GetRequiredService<ISentinelClient>();
        bool revoked = await sentinel.RevokeServiceAsync(id);
        // A false result can mean an unknown id or a caller without administrator rights; this
        // message does not tell the two apart.
        if (!revoked)
            throw new SystemErrorException($"Sentinel didn't revoke service {id} (unknown, or not an administrator).");

        Logger.AsSuccess($"Service {id} revoked: its tokens no longer work and it is unregistered.");
    }
}
