using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using WelteLio.Shared.Models.Auditor;

namespace WelteLio.Shared.Services.Auditor;

/// <summary>
/// Ships <see cref="AuditLogEntry"/> batches to Auditor's HTTP API.
///
/// Each batch is one POST to /api/audit, authenticated with a ServiceToken
/// as a Bearer header. Auditor's address and the token both come from
/// <see cref="IAuditorConnection"/>, which locates Auditor through Sentinel
/// and renews the token rather than it being read once at startup.
/// </summary>
public class AuditorService : IAuditorService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IAuditorConnection _connection;
    private readonly ILogger<AuditorService>? _logger;

    public AuditorService(
        IHttpClientFactory httpClientFactory,
        IAuditorConnection connection,
        ILogger<AuditorService>? logger = null)
    {
        _httpClientFactory = httpClientFactory;
        _connection = connection;
        _logger = logger;
    }

    public async Task LogBatchAsync(IReadOnlyCollection<AuditLogEntry> entries, CancellationToken cancellationToken = default)
    {
        // An empty batch sends nothing, so it needs neither an Auditor nor a credential.
        if (entries.Count == 0)
        {
            return;
        }

        // Serialised once, so the retry sends exactly the same body.
        var json = JsonSerializer.Serialize(entries);

        // A rejection is retried once after dropping the cached credential,
        // because the usual cause is a token that expired or was revoked between
        // the batch being queued and sent - and dropping a batch over that would
        // lose audit records the queue already accepted. The retry re-resolves
        // Sentinel rather than reusing the cached address: if Auditor has moved,
        // re-sending the token there would only hand that credential away.
        var response = await PostAsync(json, cancellationToken);
        // Only 401 is retried. Any other failure, or a second 401, is thrown below.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
        {
            _logger?.LogWarning("Auditor rejected the ServiceToken - refreshing it and retrying once");
            // The first response is replaced by the retry's, so it has to be released here.
            response.Dispose();
            _connection.Invalidate();
            response = await PostAsync(json, cancellationToken);
        }

        // Not EnsureSuccessStatusCode: that would drop the response body,
        // which carries Auditor's reason for the failure
        using (response)
        {
            if (!response.IsSuccessStatusCode)
            {
                var error = await response.Content.ReadAsStringAsync(cancellationToken);
                throw new HttpRequestException(
                    $"Auditor API returned {response.StatusCode} for a batch of {entries.Count} entries: {error}",
                    null,
                    response.StatusCode);
            }
        }

        _logger?.LogDebug("Delivered {Count} audit log entries to Auditor", entries.Count);
    }

    /// <summary>
    /// Throws - rather than returning a missing response - when no Auditor can
    /// be located or no credential obtained, because that is a service fault an
    /// operator has to see rather than a request that was legitimately denied.
    /// </summary>
    private async Task<HttpResponseMessage> PostAsync(string json, CancellationToken cancellationToken)
    {
        // Exceptions from here leave LogBatchAsync directly, on the retry as well as the first
        // attempt.
        var target = await _connection.GetTargetAsync(cancellationToken)
            ?? throw new HttpRequestException(
                "No Auditor is available (none registered with Sentinel, or Sentinel is unreachable)", null,
                HttpStatusCode.ServiceUnavailable);

        // The path is absolute, so any path on BaseAddress is dropped and only its scheme, host
        // and port are kept.
        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(target.BaseAddress, "/api/audit"))
        {
            Content = new StringContent(json, Encoding.UTF8, "application/json")
        };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", target.Token);
        // Asks Auditor to send no body on success; failures still carry the reason read above.
        request.Headers.TryAddWithoutValidation("Prefer", "return=minimal");

        return await _httpClientFactory.CreateClient("auditor").SendAsync(request, cancellationToken);
    }
}
