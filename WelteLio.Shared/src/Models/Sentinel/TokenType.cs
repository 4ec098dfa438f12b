/*
 * Token kinds, written in JSON as the lowercase names given per member. Their numbers follow
 * declaration order, so Generic is 0 and the default.
 */
using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Sentinel;

[JsonConverter(typeof(JsonStringEnumConverter))]
public enum TokenType
{
    [JsonStringEnumMemberName("generic")] Generic,
    [JsonStringEnumMemberName("mcp")]     MCP,
    [JsonStringEnumMemberName("mal")]     Mal,
    [JsonStringEnumMemberName("identity")] Identity,
    [JsonStringEnumMemberName("user")]    User,
    [JsonStringEnumMemberName("admin")]   Admin,
    [JsonStringEnumMemberName("memory")]  Memory,
    [JsonStringEnumMemberName("access")]  Access      // Access token (only register service)
}
