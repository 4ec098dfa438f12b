/*
 * Validation outcome read from the identity service's JSON reply, returned unchanged by
 * IdentityService.
 */
namespace WelteLio.Shared.Models.Identity;

public class TokenValidationResult
{
    public bool IsValid { get; set; }
    public string? Token { get; set; }
    public string? EndpointType { get; set; }
    public string? Message { get; set; }
}
