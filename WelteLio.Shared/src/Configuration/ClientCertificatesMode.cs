/*
 * Parses a ClientCertificates name ignoring case; null or unparsable text yields the caller's
 * fallback.
 */
namespace WelteLio.Shared.Configuration;

public static class ClientCertificatesMode
{
    public static ClientCertificates Parse(string value, ClientCertificates fallback) =>
        Enum.TryParse(value, true, out ClientCertificates mode) ? mode : fallback;
}

public sealed record HttpClientCertificatesDefault(ClientCertificates Mode);
