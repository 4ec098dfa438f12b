/*
 * Revokes a Sentinel service by id. An empty id or a refused revocation is turned into an
 * exception, so a failure never reaches the success message.
 */
using System.CommandLine;
using System.Threading.Tasks;
using WelteLio.CLI.Exceptions;
using WelteLio.Shared.Services.Sentinel;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Commands.Revoke;

/// <summary>
/// Revokes a service (administrators only): every token it holds stops working and it leaves the
/// registry.
/// </summary>
public class RevokeServiceCommand : BaseCommand
{
    private readonly Argument<string> _id;

    public RevokeServiceCommand() : base("service", "Revoke every token of a service and its registration")
    {
        _id = new Argument<string>("id")
        {
            Description = "The service's id (as `get services` lists it)"
        };

        Add(_id);
    }

    protected override async Task ExecuteAsync()
    {
        var id = ParseResult.GetValue(_id);
        // Whitespace-only ids are rejected here, before any call to Sentinel.
        if (string.IsNullOrWhiteSpace(id))
        {
            throw new UserErrorException("A service id is required.");
        }

        var revoked = await GetRequiredService<ISentinelClient>().RevokeServiceAsync(id);
        // A false result covers both an unknown id and a caller without administrator rights, and
        // the message does not tell them apart.
        if (!revoked)
        {
            throw new SystemErrorException($"Sentinel didn't revoke service {id} (unknown, or not an administrator).");
        }
        LogMessage.AsSuccess($"Service {id} revoked: its tokens no longer work and it is unregistered.");
    }
}
