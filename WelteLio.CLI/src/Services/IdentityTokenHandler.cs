using System.Net;
using Bellemex.Toolbox.Logging;

namespace WelteLio.CLI.Services;

/// <summary>
/// A <see cref="DelegatingHandler"/> that keeps the CLI's Identity session fresh and stamps its
/// Sentinel credential.
/// </summary>
/// <remarks>
/// <para>
/// On every request it asks the configuration which credential the user is on. A
/// <see cref="SentinelTokenMode.WelteLioAccount"/> user has their access token refreshed
/// proactively and a 401 answered with a single transparent renew-and-retry. A
/// <see cref="SentinelTokenMode.Manual"/> user is unaffected entirely - no Identity call is
/// ever made for them, so a long-lived token keeps working offline.
/// </para>
/// <para>
/// The stamp is made every send from configuration rather than baked in at construction, so a
/// switch of credential takes effect on the next call without rebuilding the process's
/// <see cref="HttpClient"/>.
/// </para>
/// </remarks>
public class IdentityTokenHandler : DelegatingHandler
{
    private const string TokenHeader = "X-Api-Token";

    private readonly ISentinelConfigService _config;
    private readonly IIdentitySessionService _session;

    /// <summary>
    /// Initializes a new instance of the <see cref="IdentityTokenHandler"/> class.
    /// </summary>
    /// <param name="config">
    /// The CLI configuration service that records the active credential mode.
    /// </param>
    /// <param name="session">
    /// The Identity session service used to keep the access token fresh.
    /// </param>
    public IdentityTokenHandler(ISentinelConfigService config, IIdentitySessionService session)
    {
        _config = config;
        _session = session;
    }

    /// <inheritdoc />
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request,
                                                                 CancellationToken cancellationToken)
    {
        // Only Identity-session users are refreshed; others are sent through untouched with no
        // Identity call and no stamp.
        if (!_config.UsesIdentitySession())
        {
            return await base.SendAsync(request, cancellationToken);
        }

        await _session.EnsureFreshAsync(cancellationToken);

        // A request with a body cannot be resent. Clone it before the first attempt, while the
        // content stream is still intact, so a 401 can be answered with a single retry.
        var retry = await CloneAsync(request, cancellationToken);

        Stamp(request);

        var response = await base.SendAsync(request, cancellationToken);

        // The first response is returned as is when it is not a 401, or when the forced refresh
        // fails, and the unused clone is released.
        if (response.StatusCode != HttpStatusCode.Unauthorized ||
            !await _session.ForceRefreshAsync(cancellationToken))
        {
            retry.Dispose();

            return response;
        }

        // The rejected response is disposed before the retry; only one retry is made, so a second
        // 401 reaches the caller.
        response.Dispose();
        // The clone carries the old token header, so it is restamped to pick up the refreshed one.
        Stamp(retry);

        return await base.SendAsync(retry, cancellationToken);
    }

    private void Stamp(HttpRequestMessage request)
    {
        var token = _config.GetSentinelToken();

        // With no configured token the request keeps whatever header it already has.
        if (string.IsNullOrEmpty(token))
        {
            return;
        }

        // The existing header is removed first because adding would append a second value instead
        // of replacing it.
        request.Headers.Remove(TokenHeader);
        request.Headers.TryAddWithoutValidation(TokenHeader, token.Trim());
    }

    private static async Task<HttpRequestMessage> CloneAsync(HttpRequestMessage request,
                                                             CancellationToken cancellationToken)
    {
        var clone = new HttpRequestMessage(request.Method, request.RequestUri)
        {
            Version = request.Version
        };

        foreach (var header in request.Headers)
        {
            clone.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        if (request.Content != null)
        {
            // The body is buffered into a byte array so both the original and the clone can send
            // it; this reads the whole content into memory.
            var content = new ByteArrayContent(await request.Content.ReadAsByteArrayAsync(cancellationToken));

            foreach (var header in request.Content.Headers)
            {
                content.Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            clone.Content = content;
        }

        return clone;
    }
}
