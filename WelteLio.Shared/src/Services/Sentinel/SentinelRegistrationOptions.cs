using Bellemex.Toolbox;
using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

/// <summary>
/// Capabilities is declared with new, so it hides an inherited member of the same name, and code
/// typed as the base class sees that member instead. WithheldCapabilities compares
/// case-insensitively, while Capabilities is a plain list that keeps duplicates and case variants.
/// </summary>
public class SentinelRegistrationOptions : BellemexOptions<SentinelRegistrationOptions>
{
	/// <summary>
	/// The type this service advertises to Sentinel
	/// </summary>
	public ServiceType ServiceType { get; set; }

	/// <summary>
	/// Display name for this service instance (defaults to machine name)
	/// </summary>
	public string Name { get; set; } = Environment.MachineName;

	/// <summary>
	/// Capabilities any holder of this service's identity may exercise by default (e.g. "mli.render.*").
	/// List what's safe-by-design here — withhold anything broader via <seealso cref="WithheldCapabilities"/>.
	/// </summary>
	new public List<string> Capabilities { get; set; } = new List<string>();

	/// <summary>
	/// Custom metadata key-value pairs (e.g. ModelId, Provider, Priority)
	/// </summary>
	public Dictionary<string, string> CustomMetadata { get; set; } = new Dictionary<string, string>();

	/// <summary>
	/// Capabilities this service advertises but that its internal peers must never be granted standalone —
	/// withheld from the default-grant ceiling and only ever granted when delegated from an interactive
	/// principal. See <seealso cref="Capabilities"/>.
	/// </summary>
	public HashSet<string> WithheldCapabilities { get; set; } = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Endpoints this service exposes
	/// </summary>
	public List<ServiceEndpoint> Endpoints { get; set; } = new List<ServiceEndpoint>();
}
