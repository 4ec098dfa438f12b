/*
 * Immutable record pairing a service identifier with its type, compared by value.
 */
namespace WelteLio.Shared.Models.Sentinel
{
    public sealed record CertifiedService(string Id, string Type);
}
