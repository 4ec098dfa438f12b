/*
 * Holds the connection settings for a Sentinel client, exposed through ISentinelService.Options;
 * each YamlMember description documents its setting.
 */
using Bellemex.Toolbox;
using YamlDotNet.Serialization;

namespace WelteLio.Shared.Services.Sentinel
{
    public class SentinelServiceOptions : BellemexOptions<SentinelServiceOptions>
    {
        [YamlMember(Description = "The root url of Sentinel service (e.g. 'http://localhost:12000')")]
        public string Url { get; set; }

        [YamlMember(Description = "The authorization token for the Sentinel service")]
        public string Token { get; set; }

        /// <summary>
        /// Stays at 30 seconds unless the loaded settings supply another value.
        /// </summary>
        [YamlMember(Description = "The timeout period in seconds for Sentinel service requests")]
        public int RequestTimeoutSeconds { get; set; } = 30;
    }
}
