using WelteLio.Shared.Models.Sentinel;

// In the library's root namespace, so every Shared caller finds it without a using.
namespace WelteLio.Shared;

public static class ServiceInfoExtensions
{
    /// <summary>
    /// The address other services call this one at: its internal HTTP endpoint, else its public one;
    /// null when it announces neither.
    /// </summary>
    public static string? GetServiceHttpEndpoint(this ServiceInfo service) =>
        service.GetEndpoint(ServiceEndpointType.HttpInternal) ?? service.GetEndpoint(ServiceEndpointType.Http);
}
