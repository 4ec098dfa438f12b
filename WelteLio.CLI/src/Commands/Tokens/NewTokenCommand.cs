/*
 * Creates a Sentinel access token from a "<category>:<role>" argument plus TTL, host and service
 * options, after checking that the options fit the category. Service tokens must name at least one
 * host, and user tokens may carry no host, service name or service id. The checked values go to
 * ITokenService.GenerateTokenAsync. OnResourceCreated prints a created token's fields and, for
 * service tokens with a configured root fingerprint, an enrollment string.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Models.Sentinel;
 
namespace WelteLio.CLI.Commands.Tokens;
 
public class NewTokenCommand : ResourceCreateCommand<AccessToken, TokenTypeArgument>
{
    public NewTokenCommand() : base("token", "Create a new token via Sentinel")
    {
        Add(new TtlOption());
        Add(new HostOption());
        Add(new ServiceNameOption());
        Add(new ServiceIdOption()
        {
            Description = "The id of an existing service the token enrolls again"
        });
    }
 
    protected override async Task<AccessToken> CreateResourceInstanceAsync()
    {
        string? role = GetName<TokenTypeArgument>();
        int separatorIndex = role?.IndexOf(':') ?? -1;
        // A null role gives -1 and fails here before role! is dereferenced. "user:admin" gives
        // index 4 and passes, while ":admin" (index 0), "user:" (colon in the last position) and
        // "useradmin" (-1) are rejected.
        if (separatorIndex <= 0 || separatorIndex == role!.Length - 1)
        {
            throw new UserErrorException($"Invalid token role '{role}'. Expected '<category>:<role>', e.g. 'user:admin' or 'service:mcp'.");
        }
        
        // Only the text before the first colon is checked, so "service:a:b" has category
        // "service".
        string category = role[..separatorIndex];
        if (category != "user" && category != "service")
        {
            throw new UserErrorException($"Invalid token category '{category}'. Must be 'user' or 'service'.");
        }
        
        TimeSpan? ttl = TtlOption.ParseTimeSpan(GetValue<string, TtlOption>());
        // A missing --host becomes an empty array, so the Length checks below need no null test.
        string[] hosts = GetValue<string[], HostOption>() ?? [];
        string? serviceName = GetValue<string, ServiceNameOption>();
        string? serviceId = GetValue<string, ServiceIdOption>();

        // --host only applies to service tokens.
        if (category == "service" && hosts.Length ==0)
        {
            throw new UserErrorException("A service token needs at least one --host: the names its service registers with.");
        }
        if (category == "user" && (hosts.Length >0 || serviceName != null || serviceId != null))
        {
            throw new UserErrorException("A user token is for no service: --host, --service and --service-id don't apply.");
        }
        ITokenService tokenService = GetRequiredService<ITokenService>();
        // The full role string is passed on, not just the category.
        return await tokenService.GenerateTokenAsync(role, ttl, default, hosts, serviceName, serviceId);
    }
 
    protected override void OnResourceCreated(AccessToken resource)
    {
        LogMessage.AsSuccess($"Token created successfully!");
        LogMessage.AsInfo($"  Token Value: {resource.TokenValue}");
        LogMessage.AsInfo($"  Role: {resource.Role}");
        LogMessage.AsInfo($"  Expires: {resource.ExpiresAt:yyyy-MM-dd HH:mm:ss}");
        if (resource.Hosts.Count > 0)
        {
            LogMessage.AsInfo($"  Hosts: {string.Join(", ", resource.Hosts)}");
        }
        if (resource.ServiceName != null)
        {
            LogMessage.AsInfo($"  Service: {resource.ServiceName}");
        }
 
        // Service tokens only: show the enrollment string (token + root fingerprint) and the join command.
        // Without a configured fingerprint no enrollment string is shown.
        if (resource.IsServiceCategory)
        {
            // If GetService yields null, the ?. chain leaves the fingerprint null and the warning
            // branch below runs.
            string? fingerprint = GetService<ICliConfigService>()?.Load().SentinelCaFingerprint;
            if (string.IsNullOrEmpty(fingerprint))
            {
                LogMessage.AsWarning("  No root fingerprint configured (`configure --sentinel-ca-fingerprint`): no enrollment string.");
            }
            else
            {
                LogMessage.AsSuccess($"  Enrollment string: {EnrollmentString.Format(resource.TokenValue, fingerprint)}");
                // Without a service name, the join hint shows a "<service>" placeholder.
                LogMessage.AsInfo($"  On the service's server: weltelio join {resource.ServiceName ?? "<service>"} <sentinel-url> <enrollment string>");
            }
        }
    }
}
