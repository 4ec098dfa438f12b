using System.Security.Claims;

using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace WelteLio.Shared.Http;

/// <summary>
/// Hands a session's access token to its client as an encrypted, time-limited credential, bound to the user it belongs to, which the client can later present in place of the bare token.
/// </summary>
public static class SessionRefreshTokens
{
	public const string Path = "/session/refresh";

	/// <summary>
	/// How long a minted token works, and so how long it can be read back.
	/// </summary>
	public static readonly TimeSpan Lifetime = TimeSpan.FromMinutes(2);

	public enum Outcome
	{
		Read,
		OtherUser,
		Unreadable,
	}

	/// <summary>
	/// Encrypts <paramref name="accessToken"/> together with the user it belongs to. The subject is inside the protected value too, not beside it, so a token can't be lifted off one response and carried as another user's.
	/// </summary>
	public static string Protect(IDataProtectionProvider provider, string purpose, string sub, string accessToken)
	{
		// The newline is the separator, so sub must not contain one, or the subject read back is
		// cut at it.
		return Protector(provider, purpose).Protect(sub + "\n" + accessToken, Lifetime);
	}

	public static Outcome Unprotect(
		IDataProtectionProvider provider,
		string purpose,
		string protectedToken,
		string? expectedSub,
		out string? accessToken)
	{
		accessToken = null;

		string plain;
		try
		{
			plain = Protector(provider, purpose).Unprotect(protectedToken);
		}
		catch (System.Security.Cryptography.CryptographicException)
		{
			return Outcome.Unreadable; // bad signature, expired ticket, or a different purpose
		}

		var split = plain.IndexOf('\n');
		// A missing, leading or trailing newline means an empty sub or an empty token, and both
		// are refused.
		if (split <= 0 || split == plain.Length - 1)
		{
			return Outcome.Unreadable;
		}

		// Ordinal comparison; a null or empty expected subject never matches, so an
		// unauthenticated caller always gets OtherUser.
		if (string.IsNullOrEmpty(expectedSub) || !string.Equals(plain[..split], expectedSub, StringComparison.Ordinal))
		{
			return Outcome.OtherUser;
		}

		accessToken = plain[(split + 1)..];
		return Outcome.Read;
	}

	/// <summary>
	/// The endpoint that mints one. It's called with GET by an authenticated user and returns the protected token together with when the session's access token lapses.
	/// </summary>
	public static IEndpointRouteBuilder MapSessionRefresh(this IEndpointRouteBuilder endpoints, string purpose)
	{
		endpoints.MapGet(
				Path,
				async (HttpContext httpContext, IDataProtectionProvider dataProtection) =>
				{
					// Set before the auth checks so 401 responses are uncacheable too, independent
					// of the default middleware.
					httpContext.Response.Headers.CacheControl = "no-store";

					var sub = httpContext.User.FindFirst("sub")?.Value;
					if (httpContext.User.Identity?.IsAuthenticated != true || string.IsNullOrEmpty(sub))
					{
						return Results.Unauthorized();
					}

					var accessToken = await httpContext.GetTokenAsync("access_token");
					if (string.IsNullOrEmpty(accessToken))
					{
						return Results.Unauthorized();
					}

					// expires_at belongs to the session's access token, not to the protected
					// value, which always lapses after Lifetime.
					var expiresAt = await httpContext.GetTokenAsync("expires_at");

					return Results.Ok(
						new
						{
							refreshToken = Protect(dataProtection, purpose, sub, accessToken),
							refreshTokenExpiresAt = expiresAt,
						});
				})
			.RequireAuthorization();

		return endpoints;
	}

	private static ITimeLimitedDataProtector Protector(IDataProtectionProvider provider, string purpose)
	{
		return provider.CreateProtector(purpose).ToTimeLimitedDataProtector();
	}
}
