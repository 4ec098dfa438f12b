// Stand-in for the product's Registry server, with only what the CLI calls (RegistryService,
// SetupSteps, RegistryInitCommand): it serves the modules of a data folder (ModuleFolder), takes
// the X-Api-Token it was started with, a pull token it minted or (with --identity-url) the access
// token of a user signed in at that Identity, and mints pull tokens.
//   serve: --data <folder> --urls <url> --token <token> [--token ...] [--cert <pem> --key <pem>]
//          [--identity-url <url>]
//   as the `registry` module: --config <registry.yaml> (RegistryYaml: the file `registry init` writes)
//   sign:  sign --data <folder> --module <name> --version <version> --key <private key pem>
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using WelteLio.Shared.Models.Registry;
using WelteLio.Shared.Services.Identity;

namespace WelteLio.Stubs.Registry;

public static class Program
{
    public static int Main(string[] args)
    {
        try
        {
            if (args.Length > 0 && args[0] == "sign")
            {
                var path = ReleaseSigner.Run(Pairs(args[1..]));
                Console.WriteLine($"Signed: {path}");
                return 0;
            }

            Build(args).Run();
            return 0;
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or CryptographicException)
        {
            Console.Error.WriteLine(ex.Message);
            return 1;
        }
    }

    /// <summary>The server for these arguments, not started yet.</summary>
    public static WebApplication Build(string[] args)
    {
        var options = Pairs(args);
        if (options["--config"].LastOrDefault() is { } config)
            return RegistryYaml.Build(config);
        var modules = new ModuleFolder(Required(options, "--data"));
        if (!options["--token"].Any(t => t.Length > 0))
            throw new ArgumentException("--token is required (one or more).");
        var identity = options["--identity-url"].LastOrDefault() is { Length: > 0 } identityUrl
            ? new IdentityJwtValidator(identityUrl, new HttpClient())
            : null;
        var tokens = new AccessTokens(options["--token"].Where(t => t.Length > 0), identity);

        var builder = NewBuilder();
        builder.WebHost.UseUrls(Required(options, "--urls"));
        if (options["--cert"].LastOrDefault() is { } cert)
        {
            var certificate = X509Certificate2.CreateFromPemFile(cert, Required(options, "--key"));
            builder.WebHost.ConfigureKestrel(k => k.ConfigureHttpsDefaults(h => h.ServerCertificate = certificate));
        }

        return Map(builder.Build(), modules, tokens, null);
    }

    internal static WebApplicationBuilder NewBuilder()
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = [] });
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        return builder;
    }

    /// <summary>The Registry's endpoints; with a mirror, what the folder lacks is asked of its upstream first.</summary>
    internal static WebApplication Map(WebApplication app, ModuleFolder modules, AccessTokens tokens, Mirror? mirror)
    {
        async Task FromUpstream(string? module = null, string? version = null)
        {
            if (mirror is null) return;
            if (module is null) await mirror.SyncAllAsync();
            else if (version is null || modules.Find(module, version) is null) await mirror.SyncAsync(module);
        }

        // Every /api call but the minting needs a token this Registry takes.
        app.Use(async (context, next) =>
        {
            var path = context.Request.Path;
            if (path.StartsWithSegments("/api") && !path.StartsWithSegments("/api/tokens/pull")
                && !await tokens.ReadsAsync(context.Request.Headers["X-Api-Token"].ToString()))
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            await next();
        });

        // What `registry init` waits for once the local Registry runs.
        app.MapGet("/health", () => "Healthy");

        app.MapGet("/api/Modules", async () =>
        {
            await FromUpstream();
            return modules.List();
        });
        app.MapGet("/api/Modules/{module}", async (string module) =>
        {
            await FromUpstream(module);
            return modules.Find(module) is { } info ? Results.Ok(info) : Results.NotFound();
        });
        app.MapGet("/api/Modules/{module}/{version}", async (string module, string version) =>
        {
            await FromUpstream(module, version);
            return modules.Find(module, version) is { } info ? Results.Ok(info) : Results.NotFound();
        });
        app.MapGet("/api/Modules/{module}/{version}/signature", async (string module, string version) =>
        {
            await FromUpstream(module, version);
            return modules.Signature(module, version) is { } path ? Results.File(path, "application/json") : Results.NotFound();
        });
        app.MapGet("/api/Modules/{module}/{version}/download", async (string module, string version, string? architecture) =>
        {
            await FromUpstream(module, version);
            return modules.Archive(module, version, architecture) is { } path ? Results.File(path, "application/gzip") : Results.NotFound();
        });

        // The product mints for a user signed in at its Identity (Bearer); without --identity-url
        // this stand-in has no Identity, so one of its start tokens stands for that user's access token.
        app.MapPost("/api/tokens/pull", async (HttpRequest request, PullTokenRequest pull) =>
        {
            var authorization = request.Headers.Authorization.ToString();
            var caller = authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)
                ? authorization[7..].Trim()
                : request.Headers["X-Api-Token"].ToString();
            if (!await tokens.MintsAsync(caller))
                return Results.Unauthorized();
            if (string.IsNullOrWhiteSpace(pull.Customer) || pull.ExpiresInDays is <= 0)
                return Results.BadRequest("A pull token needs a customer, and a positive expiresInDays if any.");
            return Results.Ok(tokens.Mint(pull.ExpiresInDays));
        });

        return app;
    }

    /// <summary>The arguments as <c>--name value</c> pairs; a name may come more than once.</summary>
    internal static ILookup<string, string> Pairs(string[] args)
    {
        if (args.Length % 2 != 0 || args.Where((_, i) => i % 2 == 0).Any(a => !a.StartsWith("--")))
            throw new ArgumentException("Expected --name value pairs; see stubs/Registry/Program.cs.");
        return Enumerable.Range(0, args.Length / 2).ToLookup(i => args[2 * i], i => args[2 * i + 1]);
    }

    internal static string Required(ILookup<string, string> options, string name) =>
        options[name].LastOrDefault() ?? throw new ArgumentException($"{name} is required.");
}

/// <summary>The tokens the stand-in takes: those it was started with, or else a signed-in user's that
/// <paramref name="identity"/> validates, and the pull tokens it minted (kept in memory, until they
/// expire or the stand-in stops).</summary>
public sealed class AccessTokens(IEnumerable<string> started, IIdentityJwtValidator? identity = null)
{
    private readonly HashSet<string> _started = started.ToHashSet(StringComparer.Ordinal);
    private readonly ConcurrentDictionary<string, DateTime?> _minted = new();

    public async Task<bool> MintsAsync(string token) =>
        _started.Contains(token) || (identity is not null && await identity.ValidateAsync(token) is not null);

    public async Task<bool> ReadsAsync(string token) =>
        (_minted.TryGetValue(token, out var expiresAt) && (expiresAt is null || expiresAt > DateTime.UtcNow))
        || await MintsAsync(token);

    public PullTokenResponse Mint(int? expiresInDays)
    {
        var token = Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(32));
        DateTime? expiresAt = expiresInDays is { } days ? DateTime.UtcNow.AddDays(days) : null;
        _minted[token] = expiresAt;
        return new PullTokenResponse { Token = token, InstallId = Guid.NewGuid().ToString(), ExpiresAt = expiresAt };
    }
}
