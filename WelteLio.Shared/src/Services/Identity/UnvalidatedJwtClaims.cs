using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using Microsoft.IdentityModel.Tokens;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Reads claims out of a JWT that has NOT been validated first.
///
/// Meant for display only: a caller could have been sent any token at all,
/// so nothing read here may be relied on to be true. Anything that must be
/// authoritative goes through IIdentityJwtValidator.
/// </summary>
public static class UnvalidatedJwtClaims
{
    private static readonly JwtSecurityTokenHandler Handler = new()
    {
        // Keep the raw "role"/"sub" claim names rather than letting the handler
        // remap them onto the .NET ClaimTypes URIs - callers ask for "role"
        MapInboundClaims = false
    };

    public static IReadOnlyList<string> ExtractPermissions(string token)
    {
        // Blank or non-JWT input gives an empty list rather than an exception. CanReadToken checks
        // only the shape, so ReadJwtToken can still fail and is caught below.
        if (string.IsNullOrWhiteSpace(token) || !Handler.CanReadToken(token))
        {
            return [];
        }
        try
        {
            // Every "role" claim is returned in token order, repeats included.
            return Handler.ReadJwtToken(token).Claims
                .Where(c => c.Type == "role")
                .Select(c => c.Value)
                .ToList();
        }
        catch
        {
            return [];
        }
    }

    /// <summary>
    /// The token's own expiry, or null if it has none or can't be read.
    ///
    /// JwtSecurityToken.ValidTo is in UTC but reports DateTimeKind.Unspecified,
    /// so it is normalised here - callers assume a UTC instant, and a string
    /// built from it would otherwise be ambiguous.
    /// </summary>
    public static DateTimeOffset? ExtractExpiry(string token)
    {
        if (string.IsNullOrWhiteSpace(token) || !Handler.CanReadToken(token))
        {
            return null;
        }
        try
        {
            var validTo = Handler.ReadJwtToken(token).ValidTo;
            // With no exp claim ValidTo comes back as DateTime.MinValue, which is reported as null
            // rather than as a real instant.
            return validTo == DateTime.MinValue
                ? null
                : new DateTimeOffset(DateTime.SpecifyKind(validTo, DateTimeKind.Utc));
        }
        catch
        {
            return null;
        }
    }

    public static string? ExtractSubject(string token)
    {
        if (string.IsNullOrWhiteSpace(token) || !Handler.CanReadToken(token))
        {
            return null;
        }

        try
        {
            // Only the first "sub" claim is used; null when there is none.
            return Handler.ReadJwtToken(token).Claims
                .FirstOrDefault(c => c.Type == "sub")?.Value;
        }
        catch
        {
            return null;
        }
    }
}
