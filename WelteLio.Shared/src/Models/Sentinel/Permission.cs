using System;
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

/// <summary>
/// Each member is one bit, so values combine with |. The highest bit is 4096, and all bits together
/// make 8191.
/// </summary>
[Flags]
[JsonConverter(typeof(JsonStringEnumConverter))]
public enum Permission
{
    None = 0,
    CreateToken = 1 << 0,          // Create new tokens
    RevokeToken = 1 << 1,          // Revoke tokens
    /// <summary>
    /// Named without a suffix; used only alongside the suffixed variants.
    /// </summary>
    RequestAccess = 1 << 2,
    RequestAccessGeneric = 1 << 3, // Generic tokens
    RequestAccessMcp = 1 << 4,     // MCP tokens
    RequestAccessMal = 1 << 5,     // MAL tokens
    RequestAccessIdentity = 1 << 6, // Identity tokens
    QueryServices = 1 << 7,        // Query all service types
    QueryServicesGeneric = 1 << 8, // Query generic services
    QueryServicesMcp = 1 << 9,     // Query MCP services
    QueryServicesMal = 1 << 10,    // Query MAL services
    QueryServicesIdentity = 1 << 11, // Query identity services
    RegisterService = 1 << 12,     // Register new services
}
