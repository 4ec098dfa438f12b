using Bellemex.Toolbox;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Url and Token stay null unless configured; RequestTimeoutSeconds is 30 when the setting is
/// absent.
/// </summary>
public class SentinelClientOptions : BellemexOptions<SentinelClientOptions>
{
	/// <summary>
	/// URL or hostname of the Sentinel server (e.g. "https://sentinel.example.com:5003" or "http://sentinel:5003")
	/// </summary>
	public string? Url { get; set; }

	/// <summary>
	/// API token for authenticating with Sentinel operator endpoints (e.g. Key_1 from key.txt)
	/// </summary>
	public string? Token { get; set; }

	/// <summary>
	/// HTTP request timeout in seconds (default 30)
	/// </summary>
	public int RequestTimeoutSeconds { get; set; } = 30;
}
