/*
 * Revokes one Sentinel token named by its preview. The name argument is wrapped in an AccessToken,
 * confirmed, then passed to ISentinelClient.RevokeTokenAsync.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Commands.Tokens;

public class DeleteTokenCommand : ResourceDeleteCommand<AccessToken, TokenNameArgument>
{
    public DeleteTokenCommand()
        : base("delete", "Revoke a token")
    {
    }

    protected override AccessToken LoadResource()
    {
        var preview = GetName<TokenNameArgument>();

        if (string.IsNullOrWhiteSpace(preview))
        {
            throw new InvalidOperationException("Token name is required");
        }

        // Only TokenValue is set, and it holds the preview, which both the confirmation prompt and
        // the revoke call use.
        return new AccessToken { TokenValue = preview };
    }

    protected override string ConfirmationOf(AccessToken resource)
        => $"Revoke the token {resource.TokenValue}... (whoever holds it loses access)?";

    protected override async Task DeleteResourceInstanceAsync(AccessToken resource)
    {
        var sentinel = GetRequiredService<ISentinelClient>();

        // A false result covers both no match and several matches on the preview; either ends the
        // command with an error.
        if (!await sentinel.RevokeTokenAsync(resource.TokenValue))
        {
            throw new InvalidOperationException(
                "Failed to revoke the token: no token with that preview, or more than one " +
                "(revoke its service instead).");
        }
    }

    protected override void OnResourceDeleted(AccessToken resource)
    {
        LogMessage.AsSuccess("Token revoked successfully.");
    }
}
