using WelteLio.Shared.Models.Sentinel;

namespace WelteLio.Shared.Services.Sentinel;

public static class ServiceInfoPort
{
    extension(ServiceInfo service)
    {
        /// <summary>
        /// The port of the first endpoint that names one (<c>https://h:8443</c> or <c>h:81</c>); 0 when
        /// none does.
        /// </summary>
        public int Port => service.Endpoints.Select(e => PortOf(e.Endpoint)).FirstOrDefault(p => p > 0);
    }

    private static int PortOf(string endpoint)
    {
        if (Uri.TryCreate(endpoint, UriKind.Absolute, out var uri) && uri.Port > 0 && endpoint.Contains("://"))
        {
            return uri.Port;
        }

        var colon = endpoint.LastIndexOf(':');
        return colon >= 0 && int.TryParse(endpoint[(colon + 1)..], out var port) ? port : 0;
    }
}
