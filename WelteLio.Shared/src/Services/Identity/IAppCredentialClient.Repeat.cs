using System.Threading;
using System.Threading.Tasks;

namespace WelteLio.Shared.Services.Identity;

/// <summary>
/// Abstraction the shared PlatformManagement client + appsettings
/// configurator depend on to obtain an application's upstream LLM
/// credentials from Identity. Plain-text secret material — callers
/// must transmit it through TLS only.
///
/// <para>
/// Authentication uses the <b>user's</b> AccessToken
/// (<c>Authorization: Bearer …</c>) — Identity authorises the call
/// via the <c>ManageSelf</c> role and pulls the application_id from
/// the user's <c>preferred_username</c> claim, which is enforced
/// against the <c>{id}</c> route parameter on the server side so a
/// user cannot read credentials for another app simply by guessing
/// ids.
/// </para>
/// </summary>
public interface IAppCredentialClient
{
    /// <summary>
    /// Reads the current <c>upstream_api_secret</c> from Identity for
    /// the application behind <paramref name="app"/>.
    /// </summary>
    /// <param name="app">Logical application identifier — the OAuth 2.0 row-level <c>client_id</c> or legacy application row id.</param>
    /// <param name="userToken">
    /// AccessToken (preferred) or <c>lgToken</c> of the user on whose
    /// behalf the lookup runs. Identity uses its <c>preferred_username</c>
    /// / <c>sub</c> claim to authorise and resolve the application.
    /// </param>
    /// <param name="cancellationToken">Cancellation.</param>
    Task<AppCredentialFetch> GetAsync(
        string app,
        string userToken,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Reports that PMS rejected <paramref name="app"/>'s
    /// <c>upstream_api_secret</c> as expired or invalid. Identity rotates the
    /// secret and refresh-token family, raises
    /// <c>CredentialExpiredOrRejected</c>, and audits the event.
    /// </summary>
    /// <param name="app">Logical application identifier — the OAuth 2.0 row-level <c>client_id</c> or legacy application row id.</param>
    /// <param name="userToken">
    /// AccessToken (preferred) or lgToken of the user that owns the app.
    /// Identity authorises through the assigned-user / client-owner gate.
    /// </param>
    /// <param name="cancellationToken">Cancellation.</param>
    Task ReportRejectedAsync(
        string app,
        string userToken,
        CancellationToken cancellationToken = default);
}
