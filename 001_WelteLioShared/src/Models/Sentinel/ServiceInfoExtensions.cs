namespace WelteLio.Shared.Models.Sentinel;

public static class ServiceInfoExtensions
{
    /// <summary>
    /// The address other services call this one at: its internal HTTP endpoint, else its public one;
    /// null when it announces neither.
    /// </summary>
    public static string? GetServiceHttpEndpoint(this ServiceInfo service) =>
        service.GetEndpoint(ServiceEndpointType.HttpInternal) ?? service.GetEndpoint(ServiceEndpointType.Http);
}
