/*
 * Validates a '<category>:<role>' argument and the service options, has Sentinel issue the token
 * through ITokenService, then prints it. User tokens must carry no host, service name or service
 * id, and service tokens need at least one host. After creation, a service token also gets an
 * enrollment string and the join command to run on the service's server. The string is built from
 * the configured root fingerprint, plus the maintenance root fingerprint for the warden role.
 */
using Bellemex.Toolbox.Logging;
using WelteLio.CLI.Arguments;
using WelteLio.CLI.Commands.Resources;
using WelteLio.CLI.Exceptions;
using WelteLio.CLI.Models;
using WelteLio.CLI.Options;
using WelteLio.CLI.Services;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.CLI.Commands.Tokens;

public class CreateTokenCommand : ResourceCreateCommand<AccessToken, TokenRoleArgument>
{
    public CreateTokenCommand()
        : base("create", "Have Sentinel issue a token")
    {
        Add(new TtlOption());
        Add(new HostOption());
        Add(new ServiceNameOption());
        Add(new ServiceIdOption { Description = "The id of an existing service the token enrolls again" });
    }

    protected override async Task<AccessToken> CreateResourceInstanceAsync()
    {
        var roleArgument = GetName<TokenRoleArgument>();

        // Split once into '<category>:<role>'.
        var separator = roleArgument?.IndexOf(':') ?? -1;

        // IndexOf finds the first colon, and a null argument gives -1, so null, ':admin' (0) and
        // 'user:' (4 == 5 - 1) are all refused; 'service:a:b' passes with category 'service'.
        if (separator <= 0 || separator == roleArgument!.Length - 1)
        {
            throw new UserErrorException(
                $"Invalid token role '{roleArgument}'. Expected '<category>:<role>', e.g. 'user:admin' or 'service:mcp'.");
        }

        // The category only drives the checks below; the whole argument, role included, is what
        // goes to the token service.
        var category = roleArgument![..separator];

        if (category != "user" && category != "service")
        {
            throw new UserErrorException(
                $"Invalid token category '{category}'. Must be 'user' or 'service'.");
        }

        var lifetime = TtlOption.ParseTimeSpan(GetValue<string, TtlOption>());
        // No --host gives an empty array, so the Length checks below never see null.
        var hosts = GetValue<string[], HostOption>() ?? [];
        var serviceName = GetValue<string, ServiceNameOption>();
        var serviceId = GetValue<string, ServiceIdOption>();

        // A service token enrolls a service: without a host it enrolls one nothing reaches.
        if (category == "service" && hosts.Length == 0)
        {
            throw new UserErrorException(
                "A service token needs at least one --host: the names its service registers with.");
        }

        // A user token is for no service: none of the service options apply.
        if (category == "user" && (hosts.Length != 0 || serviceName != null || serviceId != null))
        {
            throw new UserErrorException(
                "A user token is for no service: --host, --service and --service-id don't apply.");
        }

        return await GetRequiredService<ITokenService>().GenerateTokenAsync(
            roleArgument!, lifetime, hosts: hosts, serviceName: serviceName, serviceId: serviceId);
    }

    protected override void OnResourceCreated(AccessToken resource)
    {
        LogMessage.AsSuccess("Token created successfully!");
        LogMessage.AsInfo($"  Token Value: {resource.TokenValue}");
        LogMessage.AsInfo($"  Role: {resource.Role}");
        LogMessage.AsInfo($"  Expires: {resource.ExpiresAt:yyyy-MM-dd HH:mm:ss}");

        if (resource.Hosts.Count > 0)
        {
            LogMessage.AsInfo("  Hosts: " + string.Join(", ", resource.Hosts));
        }

        // Two live tokens on one name: two services behind it, and Sentinel's DNS answers
        // for the one registered last.
        if (resource.HostsInOtherTokens is { Count: > 0 } collisions)
        {
            // Every host that a still-live token also carries is named, comma-separated, in this
            // single warning.
            LogMessage.AsWarning("  Another live token carries " + string.Join(", ", collisions) + " too: " +
                                 "two services with one name - Sentinel's DNS answers for the one registered last. " +
                                 "Revoke the other token if this one replaces it.");
        }

        if (resource.ServiceName != null)
        {
            LogMessage.AsInfo("  Service: " + resource.ServiceName);
        }

        if (resource.IsServiceCategory)
        {
            // GetService may yield null; then both fingerprints stay null and the
            // missing-fingerprint warning below fires.
            var config = GetService<ICliConfigService>()?.Load();
            var fingerprint = config?.SentinelCaFingerprint;

            // A Warden's enrollment string also carries the maintenance root's fingerprint.
            var isWarden = string.Equals(resource.RoleName, "warden", StringComparison.OrdinalIgnoreCase);
            var maintenanceFingerprint = isWarden ? config?.MaintenanceRootFingerprint : null;

            // Returning here also skips the join hint, since without a fingerprint there is no
            // enrollment string to pass to it.
            if (string.IsNullOrEmpty(fingerprint))
            {
                LogMessage.AsWarning("  No root fingerprint configured " +
                                     "(`weltelio config set --sentinel-ca-fingerprint`): no enrollment string.");
                return;
            }

            LogMessage.AsSuccess("  Enrollment string: " +
                                 EnrollmentString.Format(resource.TokenValue, fingerprint, maintenanceFingerprint));

            // Only a Warden without a maintenance fingerprint is warned; its enrollment string
            // above was still formatted, with null in that place.
            if (isWarden && maintenanceFingerprint == null)
            {
                LogMessage.AsWarning("  No maintenance root configured (`weltelio config set --maintenance-root`): " +
                                     "this Warden will only report, act on no policy.");
            }

            // '<service>' stands in the hint when the token carries no service name.
            LogMessage.AsInfo("  On the service's server: weltelio service join " +
                              (resource.ServiceName ?? "<service>") + " <sentinel-url> <enrollment string>");
        }
    }
}
