// Stand-in for the product's Identity server, so the CLI's sign-in (login, whoami, logout) runs here:
// the OAuth device flow (RFC 8628) behind a discovery document, a page at /device where the person
// at the browser approves or denies the user code, and a token endpoint for the device-code and
// refresh-token grants, and the key its access tokens are signed with (jwks_uri), for the servers
// that check them. Any client id is accepted; everything is kept in memory.
//   dotnet run --project stubs/Identity -- --urls http://127.0.0.1:57400 [--token-lifetime 3600]
//     [--code-lifetime 600] [--interval 5]   (seconds)
//   over https (servers fetch the discovery document over https only): --urls https://127.0.0.1:57400
//     --Kestrel:Certificates:Default:Path tls.crt --Kestrel:Certificates:Default:KeyPath tls.key
using System.Net;

namespace WelteLio.Stubs.Identity;

/// <summary>Lifetimes of access tokens and device codes, and the polling interval asked of clients.</summary>
public sealed record IdentitySettings(TimeSpan TokenLifetime, TimeSpan CodeLifetime, int PollInterval);

public static class IdentityStub
{
    private const string DeviceCodeGrant = "urn:ietf:params:oauth:grant-type:device_code";

    public static void Main(string[] args) => Build(args).Run();

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions
        {
            Args = args,
            ApplicationName = typeof(IdentityStub).Assembly.GetName().Name,
        });
        var settings = new IdentitySettings(
            TimeSpan.FromSeconds(builder.Configuration.GetValue("token-lifetime", 3600)),
            TimeSpan.FromSeconds(builder.Configuration.GetValue("code-lifetime", 600)),
            builder.Configuration.GetValue("interval", 5));
        builder.Services.AddSingleton(settings);
        builder.Services.AddSingleton<DeviceFlow>();

        var app = builder.Build();

        app.MapGet("/.well-known/openid-configuration", (HttpRequest request) =>
        {
            var issuer = Issuer(request);
            return Results.Json(new Dictionary<string, object>
            {
                ["issuer"] = issuer,
                ["device_authorization_endpoint"] = issuer + "/connect/deviceauthorization",
                ["token_endpoint"] = issuer + "/connect/token",
                ["jwks_uri"] = issuer + "/.well-known/jwks",
                ["grant_types_supported"] = new[] { DeviceCodeGrant, "refresh_token" },
                ["scopes_supported"] = new[] { "openid", "profile", "email", "offline_access" },
                ["token_endpoint_auth_methods_supported"] = new[] { "none" },
            });
        });

        app.MapGet("/.well-known/jwks", (DeviceFlow flow) => Results.Json(new { keys = new[] { flow.PublicKey() } }));

        app.MapPost("/connect/deviceauthorization", async (HttpRequest request, DeviceFlow flow) =>
        {
            var form = await ReadFormAsync(request);
            if (form == null || string.IsNullOrEmpty(form["client_id"]))
            {
                return OAuthError("invalid_request", "client_id is required.");
            }

            var (deviceCode, userCode) = flow.Start(form["client_id"]!, form["scope"].ToString());
            var verificationUri = Issuer(request) + "/device";
            return Results.Json(new Dictionary<string, object>
            {
                ["device_code"] = deviceCode,
                ["user_code"] = userCode,
                ["verification_uri"] = verificationUri,
                ["verification_uri_complete"] = verificationUri + "?user_code=" + Uri.EscapeDataString(userCode),
                ["expires_in"] = (int)settings.CodeLifetime.TotalSeconds,
                ["interval"] = settings.PollInterval,
            });
        });

        // The page the CLI opens: the person says who they are and approves or denies the code.
        app.MapGet("/device", (string? user_code) => Results.Content($"""
            <!doctype html>
            <title>Sign in a device</title>
            <form method="post" action="device">
              <p><label>Code <input name="user_code" value="{WebUtility.HtmlEncode(user_code)}"></label></p>
              <p><label>User id <input name="sub"></label></p>
              <p><label>Name <input name="name"></label></p>
              <p><label>Email <input name="email"></label></p>
              <p><label>Roles <input name="roles" placeholder="comma separated"></label></p>
              <button name="action" value="approve">Approve</button>
              <button name="action" value="deny">Deny</button>
            </form>
            """, "text/html"));

        app.MapPost("/device", async (HttpRequest request, DeviceFlow flow) =>
        {
            var form = await ReadFormAsync(request);
            var userCode = form?["user_code"].ToString();
            if (form == null || string.IsNullOrWhiteSpace(userCode))
            {
                return Results.Text("user_code is required.", statusCode: StatusCodes.Status400BadRequest);
            }

            SignedInUser? user = null;
            if (form["action"] != "deny")
            {
                var subject = form["sub"].ToString().Trim();
                if (subject.Length == 0)
                {
                    return Results.Text("sub (the user id) is required to approve.", statusCode: StatusCodes.Status400BadRequest);
                }
                var name = form["name"].ToString().Trim();
                var email = form["email"].ToString().Trim();
                var roles = form["roles"].ToString().Split([',', ' '], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                user = new SignedInUser(subject, name.Length > 0 ? name : subject, email.Length > 0 ? email : null, roles);
            }

            if (!flow.Decide(userCode, user))
            {
                return Results.Text("Unknown, expired or already used code.", statusCode: StatusCodes.Status400BadRequest);
            }
            return Results.Text(user == null
                ? "The sign-in was denied."
                : $"Signed in as {user.Name}. You can return to your device.");
        });

        app.MapPost("/connect/token", async (HttpRequest request, HttpResponse response, DeviceFlow flow) =>
        {
            // RFC 6749 §5.1: token responses are never cached.
            response.Headers.CacheControl = "no-store";
            var form = await ReadFormAsync(request);
            var clientId = form?["client_id"].ToString();
            if (form == null || string.IsNullOrEmpty(clientId))
            {
                return OAuthError("invalid_request", "client_id is required.");
            }

            var result = form["grant_type"].ToString() switch
            {
                DeviceCodeGrant when !string.IsNullOrEmpty(form["device_code"]) =>
                    flow.RedeemDeviceCode(form["device_code"]!, clientId, Issuer(request)),
                "refresh_token" when !string.IsNullOrEmpty(form["refresh_token"]) =>
                    flow.RedeemRefreshToken(form["refresh_token"]!, clientId, Issuer(request)),
                DeviceCodeGrant or "refresh_token" =>
                    new TokenResult(null, "invalid_request", "The grant's code or token is missing."),
                _ => new TokenResult(null, "unsupported_grant_type", "Only the device_code and refresh_token grants are supported."),
            };
            return result.Error == null ? Results.Json(result.Tokens) : OAuthError(result.Error, result.Description!);
        });

        return app;
    }

    private static string Issuer(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}";

    private static async Task<IFormCollection?> ReadFormAsync(HttpRequest request) =>
        request.HasFormContentType ? await request.ReadFormAsync() : null;

    // RFC 6749 §5.2: an error code and its description, with status 400.
    private static IResult OAuthError(string error, string description) =>
        Results.Json(new { error, error_description = description }, statusCode: StatusCodes.Status400BadRequest);
}
