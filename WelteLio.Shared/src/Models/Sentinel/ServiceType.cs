/*
 * Identifies services by name, and the JsonStringEnumConverter attribute makes JSON carry member
 * names such as "Vault" instead of their integer values.
 */
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum ServiceType
{
    AppProxy,
    Auditor,
    Code,
    Gateway,
    Identity,
    MAL,
    MCP,
    Mail,
    Memory,
    Notificator,
    OmniSource,
    Registry,
    Runner,
    Status,
    UI,
    Vault,
    Admin,
    Warden,
    Valkey
}
