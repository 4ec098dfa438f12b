/*
 * Groups the MCP client settings (endpoint, token and default model), each tagged with its
 * configuration key under the mcp prefix.
 */
using Bellemex.Toolbox;
using WelteLio.Shared.Configuration;

namespace WelteLio.Shared.Services.MCP
{
    /// <summary>
    /// All three values are nullable strings, so callers must check them for null.
    /// </summary>
    public class McpClientOptions : BellemexOptions<McpClientOptions>
    {
        [ConfigurationValue("mcp:endpoint")]
        public string? Endpoint { get; set; }

        [ConfigurationValue("mcp:token")]
        public string? Token { get; set; }

        [ConfigurationValue("mcp:defaultModel")]
        public string? DefaultModel { get; set; }

    }
}
