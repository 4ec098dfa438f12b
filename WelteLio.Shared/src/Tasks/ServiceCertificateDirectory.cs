/*
 * Picks this service's certificate directory name: the self-issued marker's directory wins,
 * otherwise the registered service id, otherwise null.
 */
using WelteLio.Shared.Services.Sentinel;

namespace WelteLio.Shared.Tasks
{
    internal static class ServiceCertificateDirectory
    {
        public static string? Resolve(
            ISentinelRegistrationService? registrationService,
            ISelfIssuedCertificateMarker? selfMarker)
        {
            if (selfMarker is not null)
            {
                return selfMarker.DirectoryName;
            }

            if (registrationService is null)
            {
                return null;
            }

            var serviceId = registrationService.ServiceId;
            // An empty id also maps to null, so callers need only a null check.
            return string.IsNullOrEmpty(serviceId) ? null : serviceId;
        }
    }
}
