using Talaryon.Toolbox;
using Talaryon.Toolbox.Configuration;

namespace WelteLio.Shared.Services.MCP
{
    /// <summary>
    /// Each property may come from a configuration key or a command-line switch; unset ones stay
    /// null.
    /// </summary>
    public class McpClientOptions : TalaryonOptions<McpClientOptions>
    {
        [ConfigurationMap("mcp:endpoint")]
        [ParameterMap("--mcp-endpoint")]
        public string? Endpoint { get; set; }

        [ConfigurationMap("mcp:token")]
        [ParameterMap("--mcp-token")]
        public string? Token { get; set; }

        [ConfigurationMap("mcp:defaultModel")]
        [ParameterMap("--mcp-default-model")]
        public string? DefaultModel { get; set; }

    }
}
