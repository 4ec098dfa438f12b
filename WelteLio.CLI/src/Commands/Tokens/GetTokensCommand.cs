/*
 * Lists access tokens from the Sentinel client and prints each one. GetResourcesAsync picks one of
 * three client queries from the service-id and token-type options, and DisplayResource renders a
 * token as a summary line, followed by service and host lines when those are present.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Options;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;
 
namespace WelteLio.CLI.Commands.Tokens;
 
public class GetTokensCommand : ResourceGetCommand<AccessToken>
{
    private readonly TokenTypeOption _roleOption;
    private readonly ServiceIdOption _serviceIdOption;
 
    public GetTokensCommand() : base("tokens", "List tokens", "Tokens")
    {
        _roleOption = new TokenTypeOption();
        _serviceIdOption = new ServiceIdOption();
        Add(_roleOption);
        Add(_serviceIdOption);
    }
 
    protected override async Task<IReadOnlyList<AccessToken>> GetResourcesAsync()
    {
        // Whitespace-only values for either option count as not given in the checks below.
        string? role = GetValue<string, TokenTypeOption>();
        string? serviceId = GetValue<string, ServiceIdOption>();
        ISentinelClient sentinelClient = GetRequiredService<ISentinelClient>();
 
        // The service id wins over the role when both are given; with neither, all tokens are
        // listed.
        if (!string.IsNullOrWhiteSpace(serviceId))
        {
            return await sentinelClient.GetTokensForServiceAsync(serviceId);
        }
 
        if (!string.IsNullOrWhiteSpace(role))
        {
            return await sentinelClient.GetTokensByRoleAsync(role);
        }
        return await sentinelClient.GetTokensAsync();
    }
 
    protected override void DisplayResource(AccessToken resource)
    {
        // Any token with IsValid false is labelled "expired".
        string tokenStatus = resource.IsValid ? "valid" : "expired";
        // Prefers the preview so the full token value is only printed when no preview is
        // available.
        string tokenDisplay = string.IsNullOrEmpty(resource.TokenPreview) ? resource.TokenValue : resource.TokenPreview;
        // The trailing "..." is printed even when the full value stands in for the preview; the
        // expiry uses a 24-hour clock to the second.
        LogMessage.AsSuccess($"  {tokenDisplay}... (role: {resource.Role}, expires: {resource.ExpiresAt:yyyy-MM-dd HH:mm:ss}, status: {tokenStatus})");
        if (!string.IsNullOrEmpty(resource.ServiceId))
        {
            LogMessage.AsInfo($"    service: {resource.ServiceId}");
        }
        // Hosts is counted without a null check, so it must not be null.
        if (resource.Hosts.Count > 0)
        {
            LogMessage.AsInfo($"    hosts: {string.Join(", ", resource.Hosts)}");
        }
    }
}
