using System.Collections.Generic;
using System.Linq;

namespace WelteLio.Shared.Services.Identity {
    /// <summary>
    /// Everything an OIDC client needs to wire itself to its identity provider. Built fresh per service from the
    /// brokered OAuth registration (<see cref="DynamicOidcOptions"/>).
    /// </summary>
    public sealed record OidcSettings(string Authority, string ClientId, string ClientSecret, string PublicUrl,
        IReadOnlyList<string> Scopes);
}
