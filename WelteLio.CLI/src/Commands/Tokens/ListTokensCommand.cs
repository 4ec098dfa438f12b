/*
 * Lists Sentinel tokens, narrowed by service id or by role, and prints one summary line per token
 * with its service and hosts beneath it.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Options;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Commands.Tokens;

public class ListTokensCommand : ResourceGetCommand<AccessToken>
{
    private readonly TokenRoleOption _roleOption;
    private readonly ServiceIdOption _serviceIdOption;

    public ListTokensCommand()
        : base("list", "List the tokens Sentinel issued", "Tokens")
    {
        _roleOption = new TokenRoleOption();
        _serviceIdOption = new ServiceIdOption { Description = "Only the tokens of this service" };

        Add(_roleOption);
        Add(_serviceIdOption);
    }

    protected override async Task<IReadOnlyList<AccessToken>> GetResourcesAsync()
    {
        var roleFilter = GetValue<string, TokenRoleOption>();
        var serviceFilter = GetValue<string, ServiceIdOption>();
        var sentinel = GetRequiredService<ISentinelClient>();

        // Blank or whitespace-only filters count as absent, so a service id of " " falls through
        // to the role filter or to all tokens.
        if (!string.IsNullOrWhiteSpace(serviceFilter))
        {
            return await sentinel.GetTokensForServiceAsync(serviceFilter, default, true);
        }

        // When both are given, the service filter wins.
        return !string.IsNullOrWhiteSpace(roleFilter)
            ? await sentinel.GetTokensByRoleAsync(roleFilter, default, true)
            : await sentinel.GetTokensAsync(default, true);
    }

    protected override void DisplayResource(AccessToken resource)
    {
        // Any token whose IsValid is false is shown as 'expired', whatever made it invalid.
        var status = resource.IsValid ? "valid" : "expired";
        // Falls back to the full TokenValue when no preview is present; either way the line
        // appends '...' after it.
        var preview = string.IsNullOrEmpty(resource.TokenPreview)
            ? resource.TokenValue
            : resource.TokenPreview;

        LogMessage.AsSuccess($"  {preview}... (role: {resource.Role}, " +
                             $"expires: {resource.ExpiresAt:yyyy-MM-dd HH:mm:ss}, status: {status})");

        // Service and host lines are printed only when there is something to show, so a user token
        // without hosts gets the summary line alone.
        if (!string.IsNullOrEmpty(resource.ServiceId))
        {
            LogMessage.AsInfo("    service: " + resource.ServiceId);
        }

        if (resource.Hosts.Count > 0)
        {
            LogMessage.AsInfo("    hosts: " + string.Join(", ", resource.Hosts));
        }
    }
}
