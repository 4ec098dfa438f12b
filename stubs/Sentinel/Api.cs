// Stand-in Sentinel: the HTTP endpoints the CLI calls, answered from what the stand-in holds.
// Every call but /health and /ca.crt carries X-Api-Token: the bootstrap token of the configuration, the
// root bundle's break-glass token, a live token the stand-in issued, or the access token of a user
// signed in at the Identity it was started with (401 otherwise); a user with role admin is an administrator.
using System.Security.Cryptography;
using System.Text.Json;
using WelteLio.Shared.Certificates;
using WelteLio.Shared.Hosts.Hardening;
using WelteLio.Shared.Maintenance;
using WelteLio.Shared.Models.Hosts;
using WelteLio.Shared.Models.Sentinel;
using WelteLio.Shared.Services.Identity;

namespace WelteLio.Stubs.Sentinel;

/// <summary>Who called: an administrator (the configuration's tokens, a user:admin token or a signed-in admin), or a token's holder.</summary>
public sealed record Caller(bool IsAdmin, IssuedToken? Token, string Name);

public static class Api
{
    private const string TokenHeader = "X-Api-Token";

    /// <summary>A service counts as online while its registration is this recent (it registers again within the hour).</summary>
    private static readonly TimeSpan OnlineWindow = TimeSpan.FromHours(1);

    /// <summary>An enrollment token lives an hour unless asked otherwise; a user's token 30 days.</summary>
    private static readonly TimeSpan ServiceTokenLifetime = TimeSpan.FromHours(1);
    private static readonly TimeSpan UserTokenLifetime = TimeSpan.FromDays(30);

    public static void Map(WebApplication app, StandinSettings settings, SentinelState state, IIdentityJwtValidator? identity = null)
    {
        app.Use(async (context, next) =>
        {
            if (context.Request.Path.StartsWithSegments("/health") || context.Request.Path.StartsWithSegments("/ca.crt"))
            {
                await next(context);
                return;
            }

            var caller = await IdentifyAsync(context.Request.Headers[TokenHeader].ToString(), settings, state, identity);
            if (caller is null)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await context.Response.WriteAsync("Unknown, expired or revoked token.");
                return;
            }

            context.Items[nameof(Caller)] = caller;
            await next(context);
        });

        app.MapGet("/health", () => "Healthy");
        // A client pinned to Sentinel's root fetches it here (PinnedRootHttpHandler).
        app.MapGet("/ca.crt", () => Results.Text(settings.CaChainPem, "application/x-pem-file"));

        var api = app.MapGroup("/api");
        var admin = app.MapGroup("/api").AddEndpointFilter(async (context, next) =>
            CallerOf(context.HttpContext).IsAdmin
                ? await next(context)
                : Results.Text("Only an administrator may do that.", statusCode: StatusCodes.Status403Forbidden));

        MapTokens(api, admin, state);
        MapServices(api, admin, state);
        MapHosts(api, admin, state);
        MapMaintenance(admin, settings, state);
    }

    private static Caller CallerOf(HttpContext context) => (Caller)context.Items[nameof(Caller)]!;

    private static async Task<Caller?> IdentifyAsync(string token, StandinSettings settings, SentinelState state, IIdentityJwtValidator? identity)
    {
        if (string.IsNullOrWhiteSpace(token)) return null;
        token = token.Trim();

        if (settings.StaticToken is { Length: > 0 } bootstrap && Same(token, bootstrap))
            return new Caller(true, null, "the bootstrap token");
        if (settings.BreakGlassTokenHash is { Length: > 0 } hash && Same(IntermediateBundle.HashToken(token), hash))
            return new Caller(true, null, "the break-glass token");

        var issued = state.Read(s => s.Tokens.FirstOrDefault(t => t.IsLive && Same(t.Value, token)));
        if (issued is not null)
            return new Caller(issued.IsAdmin, issued, $"{issued.Role} token {issued.Preview}");

        // The validator takes no token that is no JWT.
        if (identity is null || await identity.ValidateAsync(token) is not { } user)
            return null;
        return new Caller(VerifiedUser.PermissionsOf(user).Contains("admin"), null, $"signed-in user {user.FindFirst("sub")?.Value}");
    }

    private static bool Same(string a, string b) =>
        CryptographicOperations.FixedTimeEquals(System.Text.Encoding.UTF8.GetBytes(a), System.Text.Encoding.UTF8.GetBytes(b));

    private static void MapTokens(RouteGroupBuilder api, RouteGroupBuilder admin, SentinelState state)
    {
        admin.MapPost("/tokens/generate", (AccessTokenRequest request) =>
        {
            var separator = request.Role.IndexOf(':');
            var category = separator > 0 ? request.Role[..separator] : string.Empty;
            if (category is not ("user" or "service") || separator == request.Role.Length - 1)
                return Results.Text($"'{request.Role}' is no role: '<user|service>:<role>'.", statusCode: 400);
            var hosts = (request.Hosts ?? []).Select(h => h.Trim().ToLowerInvariant()).Where(h => h.Length > 0).Distinct().ToList();
            if (category == "service" && hosts.Count == 0)
                return Results.Text("A service token needs the hosts its service registers with.", statusCode: 400);
            if (category == "user" && (hosts.Count > 0 || request.ServiceName != null || request.ServiceId != null))
                return Results.Text("A user token is for no service.", statusCode: 400);
            if (request.Expiration is { } asked && asked <= TimeSpan.Zero)
                return Results.Text("A token's lifetime is positive.", statusCode: 400);

            var token = new IssuedToken
            {
                Value = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32)),
                Role = request.Role,
                ServiceName = request.ServiceName,
                ServiceId = category == "service" ? request.ServiceId ?? Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)) : null,
                Hosts = hosts,
                ExpiresAt = DateTimeOffset.UtcNow + (request.Expiration ?? (category == "service" ? ServiceTokenLifetime : UserTokenLifetime)),
            };

            var shown = state.Change(s =>
            {
                var taken = s.Tokens.Where(t => t.IsLive).SelectMany(t => t.Hosts).ToHashSet();
                s.Tokens.Add(token);
                var result = token.Show(withValue: true);
                result.HostsInOtherTokens = hosts.Where(taken.Contains).ToList();
                return result;
            });
            return Results.Ok(shown);
        });

        admin.MapGet("/tokens", () => Live(state, _ => true));
        admin.MapGet("/tokens/by-role/{role}", (string role) => Live(state, t => t.Role == role));
        admin.MapGet("/tokens/by-service/{id}", (string id) => Live(state, t => t.ServiceId == id));

        api.MapGet("/tokens/self", (HttpContext context) =>
            CallerOf(context).Token is { } token
                ? Results.Ok(token.Show())
                : Results.Text($"Called with {CallerOf(context).Name}, which is no issued token.", statusCode: 404));

        admin.MapDelete("/tokens/{preview}", (string preview) => state.Change(s =>
        {
            var matches = s.Tokens.Where(t => t.Value.StartsWith(preview, StringComparison.Ordinal)).ToList();
            if (matches.Count == 0) return Results.Text($"No token {preview}.", statusCode: 404);
            if (matches.Count > 1) return Results.Text($"{matches.Count} tokens start with {preview}: revoke their service instead.", statusCode: 409);
            s.Tokens.Remove(matches[0]);
            return Results.Ok();
        }));
    }

    private static IResult Live(SentinelState state, Func<IssuedToken, bool> which) =>
        Results.Ok(state.Read(s => s.Tokens.Where(t => t.IsLive && which(t)).Select(t => t.Show()).ToList()));

    private static void MapServices(RouteGroupBuilder api, RouteGroupBuilder admin, SentinelState state)
    {
        api.MapGet("/services", (string? type) => Results.Ok(state.Read(s =>
        {
            var now = DateTimeOffset.UtcNow;
            foreach (var service in s.Services) service.IsOnline = now - service.LastSeen < OnlineWindow;
            return s.Services.Where(service => type is null || string.Equals(service.Type, type, StringComparison.OrdinalIgnoreCase)).ToList();
        })));

        // A service registers with its own token: the id and the names it may register under are the token's.
        api.MapPost("/services/register", (ServiceRegistrationRequest request, HttpContext context) =>
        {
            if (CallerOf(context).Token is not { ServiceId: { } id } token || !token.Role.StartsWith("service:", StringComparison.Ordinal))
                return Results.Text("Only a service's token registers a service.", statusCode: 403);
            var host = request.Host?.Trim().ToLowerInvariant() ?? token.Hosts[0];
            if (!token.Hosts.Contains(host))
                return Results.Text($"The token is for {string.Join(", ", token.Hosts)}, not {host}.", statusCode: 403);

            var service = new ServiceInfo
            {
                Id = id,
                Name = token.ServiceName ?? request.Name,
                Type = request.Type,
                Host = host,
                IsOnline = true,
                LastSeen = DateTimeOffset.UtcNow,
                Endpoints = request.Endpoints,
            };
            state.Change(s =>
            {
                s.Services.RemoveAll(known => known.Id == id);
                s.Services.Add(service);
                return service;
            });
            return Results.Ok(service);
        });

        admin.MapPost("/services/{id}/revoke", (string id) => state.Change(s =>
        {
            var removed = s.Services.RemoveAll(service => service.Id == id) + s.Tokens.RemoveAll(t => t.ServiceId == id);
            return removed == 0 ? Results.Text($"No service {id}.", statusCode: 404) : Results.Ok();
        }));
    }

    private static void MapHosts(RouteGroupBuilder api, RouteGroupBuilder admin, SentinelState state)
    {
        admin.MapGet("/hosts", () => Results.Ok(state.Read(s => s.Reports.Values.ToList())));

        // A Warden's report: the newest one of each host is kept, and what it says of orders goes to their records.
        api.MapPost("/hosts/report", (HostReport report) =>
        {
            if (string.IsNullOrWhiteSpace(report.Host)) return Results.Text("The report names no host.", statusCode: 400);
            var host = report.Host.Trim().ToLowerInvariant();
            state.Change(s =>
            {
                if (s.Reports.TryGetValue(host, out var kept) && kept.CollectedAt >= report.CollectedAt) return 0;
                s.Reports[host] = report;
                foreach (var outcome in report.Maintenance?.Orders ?? [])
                    if (s.Orders.FirstOrDefault(o => o.Id == outcome.Id) is { } record)
                        record.Outcomes[host] = outcome;
                return 0;
            });
            return Results.Ok();
        });
    }

    private static void MapMaintenance(RouteGroupBuilder admin, StandinSettings settings, SentinelState state)
    {
        admin.MapGet("/maintenance/orders", () => Results.Ok(state.Read(s => s.Orders.ToList())));

        admin.MapGet("/maintenance/{kind}", (string kind) =>
            kind is SignedDocument.KeyringKind or SignedDocument.PolicyKind && state.Read(s => s.Documents.GetValueOrDefault(kind)) is { } document
                ? Results.Ok(document)
                : Results.NotFound());

        admin.MapPut("/maintenance/{kind}", (string kind, SignedDocument document, HttpContext context) =>
        {
            if (document.Kind != kind) return Results.Text($"That is a {document.Kind}, not a {kind}.", statusCode: 400);
            return Refusing(() => state.Change(s => Publish(s, document, Actor(context), settings)));
        });

        admin.MapGet("/maintenance/drafts", () => Results.Ok(state.Read(s => s.Drafts.Select(d => Counted(d, s.Keyring, settings)).ToList())));

        admin.MapGet("/maintenance/drafts/{id}", (string id) =>
            state.Read(s => s.Drafts.FirstOrDefault(d => d.Id == id) is { } draft ? Counted(draft, s.Keyring, settings) : null) is { } found
                ? Results.Ok(found)
                : Results.NotFound());

        admin.MapPut("/maintenance/drafts", (SignedDocument document, HttpContext context) =>
            Refusing(() => state.Change(s => Results.Ok(Draft(s, document, Actor(context), settings)))));

        admin.MapDelete("/maintenance/drafts/{id}", (string id) =>
            state.Change(s => s.Drafts.RemoveAll(d => d.Id == id)) == 0 ? Results.Text($"No draft {id}.", statusCode: 404) : Results.Ok());

        admin.MapPost("/maintenance/drafts/{id}/publish", (string id, HttpContext context) => Refusing(() => state.Change(s =>
        {
            if (s.Drafts.FirstOrDefault(d => d.Id == id) is not { } draft) return Results.Text($"No draft {id}.", statusCode: 404);
            Counted(draft, s.Keyring, settings);
            if (!draft.Complete)
                return Results.Text($"Draft {id} has {draft.SignedBy.Count} of the {draft.Needed} signature(s) it needs.", statusCode: 409);
            var published = Publish(s, draft.Document, Actor(context), settings);
            s.Drafts.Remove(draft);
            return published;
        })));
    }

    /// <summary>Who acted: the person the request names (<see cref="MaintenanceActor"/>), else the token.</summary>
    private static string Actor(HttpContext context) =>
        MaintenanceActor.Describe(context.Request.Headers[MaintenanceActor.UserIdHeader], context.Request.Headers[MaintenanceActor.UserNameHeader])
        ?? CallerOf(context).Name;

    /// <summary>A document that doesn't hold up is refused with the reason, as 422.</summary>
    private static IResult Refusing(Func<IResult> act)
    {
        try
        {
            return act();
        }
        catch (Exception e) when (e is MaintenanceSignatureException or JsonException or FormatException)
        {
            return Results.Text(e.Message, statusCode: StatusCodes.Status422UnprocessableEntity);
        }
    }

    /// <summary>
    /// Publishes a signed keyring, policy or order for the Wardens. A keyring must be its root's (the first one
    /// published sets the root) and not older; a policy or an order must carry the signatures the keyring asks.
    /// </summary>
    private static IResult Publish(SentinelState s, SignedDocument document, string by, StandinSettings settings)
    {
        var keyring = s.Keyring;
        var now = DateTimeOffset.UtcNow;
        switch (document.Kind)
        {
            case SignedDocument.KeyringKind:
                var root = keyring?.RootPublicKeyPem ?? document.Read<MaintenanceKeyring>().RootPublicKeyPem;
                MaintenanceVerifier.VerifyKeyring(document, FingerprintOrEmpty(root), keyring?.Serial ?? 0);
                s.Documents[SignedDocument.KeyringKind] = document;
                return Results.Ok();

            case SignedDocument.PolicyKind when keyring is not null:
                MaintenanceVerifier.VerifyPolicy(document, keyring, HardeningProfile.Versions, now);
                s.Documents[SignedDocument.PolicyKind] = document;
                return Results.Ok();

            case SignedDocument.OrderKind when keyring is not null:
                var order = document.Read<MaintenanceOrder>();
                if (s.Orders.Any(o => o.Id == order.Id))
                    return Results.Text($"Order {order.Id} is published already: an order runs once.", statusCode: 409);
                var verified = MaintenanceVerifier.VerifyOrder(document, keyring, null!, now, null, order.Hosts.Any(settings.RunsSentinel));
                s.Orders.Add(new MaintenanceOrderRecord
                {
                    Id = order.Id,
                    Document = document,
                    Hash = document.Hash(),
                    PublishedAt = now,
                    PublishedBy = by,
                    SignedBy = verified.SignedBy.Select(k => k.Name).ToList(),
                });
                return Results.Ok();

            case SignedDocument.PolicyKind or SignedDocument.OrderKind:
                return Results.Text("No keyring is published: publish the signed keyring first.", statusCode: 409);

            default:
                return Results.Text($"A {document.Kind} is nothing Sentinel publishes.", statusCode: 400);
        }
    }

    private static string FingerprintOrEmpty(string publicKeyPem)
    {
        try
        {
            return MaintenanceKeys.FingerprintOf(publicKeyPem);
        }
        catch (Exception e) when (e is ArgumentException or CryptographicException)
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// A pushed policy or order: a new draft, or its signatures added to the draft of the same document (by its hash).
    /// Each signature must be a good one of a key in the published keyring.
    /// </summary>
    private static MaintenanceDraft Draft(SentinelState s, SignedDocument document, string by, StandinSettings settings)
    {
        if (document.Kind is not (SignedDocument.PolicyKind or SignedDocument.OrderKind))
            throw new MaintenanceSignatureException($"A {document.Kind} is no draft: only policies and orders are.");
        var keyring = s.Keyring ?? throw new MaintenanceSignatureException("No keyring is published: publish the signed keyring first.");
        var problems = document.Kind == SignedDocument.PolicyKind
            ? document.Read<MaintenancePolicy>().Problems(HardeningProfile.Versions)
            : document.Read<MaintenanceOrder>().Problems();
        if (problems.Count > 0) throw new MaintenanceSignatureException(string.Join("; ", problems) + ".");

        var signers = new List<MaintenanceKey>();
        foreach (var signature in document.Signatures)
        {
            var key = keyring.Keys.FirstOrDefault(k => MaintenanceKeys.IdOf(k.PublicKeyPem) == signature.KeyId)
                ?? throw new MaintenanceSignatureException($"Key {signature.KeyId} isn't in keyring {keyring.Serial}.");
            if (document.SignatureProblem(key) is { } problem) throw new MaintenanceSignatureException(problem + ".");
            signers.Add(key);
        }

        var hash = document.Hash();
        var draft = s.Drafts.FirstOrDefault(d => d.Hash == hash);
        if (draft is null)
        {
            draft = new MaintenanceDraft
            {
                Id = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(8)),
                Title = document.Kind == SignedDocument.PolicyKind
                    ? $"Policy {document.Read<MaintenancePolicy>().Serial}"
                    : $"Order {document.Read<MaintenanceOrder>().Id} ({document.Read<MaintenanceOrder>().Action})",
                CreatedAt = DateTimeOffset.UtcNow,
                CreatedBy = by,
                Reason = document.Kind == SignedDocument.OrderKind ? document.Read<MaintenanceOrder>().Reason : null,
                Document = new SignedDocument { Kind = document.Kind, Payload = document.Payload },
                Hash = hash,
            };
            s.Drafts.Add(draft);
        }

        foreach (var (signature, key) in document.Signatures.Zip(signers))
        {
            draft.Document.Add(signature);
            draft.Signatures.RemoveAll(d => d.KeyName == key.Name);
            draft.Signatures.Add(new DraftSignature { KeyName = key.Name, Kind = key.Kind, Person = key.Person, AddedAt = DateTimeOffset.UtcNow, AddedBy = by });
        }
        return Counted(draft, keyring, settings);
    }

    /// <summary>The draft's count against the keyring published now.</summary>
    private static MaintenanceDraft Counted(MaintenanceDraft draft, MaintenanceKeyring? keyring, StandinSettings settings)
    {
        draft.SignedBy = keyring is null ? [] : MaintenanceVerifier.Signers(draft.Document, keyring).Select(k => k.Person).ToList();
        draft.Needed = keyring is null ? 0 : MaintenanceVerifier.Needed(draft.Document, keyring, settings.RunsSentinel);
        draft.Complete = draft.SignedBy.Count > 0 && draft.SignedBy.Count >= draft.Needed;
        return draft;
    }
}
