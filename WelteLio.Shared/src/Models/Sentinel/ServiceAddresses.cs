/*
 * Holds a private and a public address, either of which may be null.
 */
namespace WelteLio.Shared.Models.Sentinel
{
    public class ServiceAddresses
    {
        public string? PrivateAddress { get; set; }
        public string? PublicAddress { get; set; }
    }
}
