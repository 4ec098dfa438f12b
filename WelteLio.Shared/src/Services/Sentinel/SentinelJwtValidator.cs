using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.Extensions.Logging;
using Microsoft.IdentityModel.Tokens;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Validates Sentinel-issued ServiceToken JWTs on the data plane. Requires no network access — validation
/// rests entirely on the locally cached public key material. Because Sentinel signs with ES256, this
/// validates against a public-key set rather than a symmetric secret.
/// </summary>
public class SentinelJwtValidator : ISentinelJwtValidator
{
	private static readonly JwtSecurityTokenHandler Handler = new JwtSecurityTokenHandler
	{
		// Keep claim names exactly as issued rather than mapping inbound claims to .NET's long URI form
		MapInboundClaims = false,
	};

	/// <summary>JWT issuer identifier for Sentinel-minted tokens</summary>
	public const string Issuer = "sentinel";

	private readonly ISentinelSigningKeyCache signingKeyCache;
	private readonly ILogger<SentinelJwtValidator>? logger;

	public SentinelJwtValidator(ISentinelSigningKeyCache signingKeyCache, ILogger<SentinelJwtValidator>? logger = null)
	{
		this.signingKeyCache	= signingKeyCache;
		this.logger				= logger;
	}

	/// <summary>
	/// Validates a ServiceToken JWT. Checks its signature against the cached Sentinel public keys, that it was
	/// minted by this Sentinel (issuer), and that it is audience-bound to this specific service.
	/// </summary>
	/// <param name="token">The encoded ServiceToken JWT</param>
	/// <param name="ownServiceId">This service's registered ID — must match the token's audience claim</param>
	/// <returns>The token's claims if valid; otherwise null</returns>
	public ClaimsPrincipal? Validate(string token, string ownServiceId)
	{
		// An empty service ID leaves no audience to bind to, so both inputs must be non-empty.
		if (String.IsNullOrEmpty(token) || String.IsNullOrEmpty(ownServiceId))
			return null;

		// Unparseable input is rejected here without logging, before any key material is loaded.
		if (Handler.CanReadToken(token) == false)
			return null;

		// Current is read once so every key below comes from the same snapshot.
		SentinelSigningKeys? signingKeys	= signingKeyCache.Current;
		if (signingKeys == null)
		{
			logger?.LogDebug("Rejected ServiceToken: no Sentinel signing key cached yet");
			return null;
		}
		
		List<SecurityKey> trustedKeys	= new List<SecurityKey>
		{
			LoadPublicKey(signingKeys.CurrentKeyPem, signingKeys.CurrentKeyId),
		};

		// The prior key is eligible only while its rotation-overlap window has not lapsed
		if (String.IsNullOrEmpty(signingKeys.PreviousKeyPem) == false)
		{
			// A missing expiry becomes DateTimeOffset.MinValue, which is never later than now, so
			// a previous key without an expiry is never trusted.
			DateTimeOffset staleAfter	= signingKeys.PreviousKeyValidUntil ?? default(DateTimeOffset);
			if (staleAfter > DateTimeOffset.UtcNow)
				trustedKeys.Add(LoadPublicKey(signingKeys.PreviousKeyPem, signingKeys.PreviousKeyId));
		}

		// The upcoming key is trusted ahead of its cutover so tokens signed with it validate as soon as
		// Sentinel switches over.
		if (String.IsNullOrEmpty(signingKeys.NextKeyPem) == false)
			trustedKeys.Add(LoadPublicKey(signingKeys.NextKeyPem, signingKeys.NextKeyId));

		TokenValidationParameters validationParams	= new TokenValidationParameters
		{
			ValidIssuer					= Issuer,
			IssuerSigningKeys			= trustedKeys,
			ValidAlgorithms				= new[] { SecurityAlgorithms.EcdsaSha256 },
			ValidAudience				= ownServiceId,
			// No ClockSkew override — the default tolerance applies.
		};

		try
		{
			// Any failure, including a bad signature, a wrong issuer or audience, expiry, or a
			// non-ES256 header, throws and is turned into null below.
			return Handler.ValidateToken(token, validationParams, out _);
		}
		catch (Exception ex)
		{
			logger?.LogDebug(ex, "Rejected token as a valid Sentinel ServiceToken JWT");
			return null;
		}
	}

	/// <summary>
	/// Builds an ES256 public key from an SPKI ("BEGIN PUBLIC KEY") PEM cached from Sentinel.
	/// </summary>
	private static SecurityKey LoadPublicKey(string pem, string? keyId)
	{
		ECDsa ecdsa					= ECDsa.Create();
		ecdsa.ImportFromPem(pem.AsSpan());
		ECDsaSecurityKey key	= new ECDsaSecurityKey(ecdsa);
		// The key ID lets the handler pick the key named by a token's kid header.
		key.KeyId							= keyId;
		return key;
	}
}
