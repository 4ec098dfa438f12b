using System.Text.Json.Serialization;

namespace WelteLio.Shared.Models.Registry
{
    /// <summary>
    /// Metadata about an install pull token, as listed by the Registry admin endpoint.
    /// A pull token names an install and a customer.
    /// </summary>
    public class PullTokenInfo
    {
        /// <summary>
        /// The JSON names pin the camelCase wire form whatever the serializer's naming policy.
        /// </summary>
        [JsonPropertyName("tokenId")]
        public required string TokenId { get; set; }

        [JsonPropertyName("installId")]
        public required string InstallId { get; set; }

        [JsonPropertyName("customer")]
        public required string Customer { get; set; }

        [JsonPropertyName("subject")]
        public required string Subject { get; set; }

        /// <summary>
        /// Non-nullable, so a missing issuedAt deserializes as DateTime's default value.
        /// </summary>
        [JsonPropertyName("issuedAt")]
        public DateTime IssuedAt { get; set; }

        [JsonPropertyName("lastUsedAt")]
        public DateTime? LastUsedAt { get; set; }

        /// <summary>
        /// A null expiry is the value shown when no expiresAt is given.
        /// </summary>
        [JsonPropertyName("expiresAt")]
        public DateTime? ExpiresAt { get; set; }

        /// <summary>
        /// Revoked and RevokedAt are independent properties; the shown code does not keep them in
        /// step.
        /// </summary>
        [JsonPropertyName("revoked")]
        public bool Revoked { get; set; }

        [JsonPropertyName("revokedAt")]
        public DateTime? RevokedAt { get; set; }
    }
}
