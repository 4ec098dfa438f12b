/*
 * Checks that the endpoint and token are present, packs them with a model name into options, and
 * builds a MAL client from those options, logging the creation when a logger was supplied.
 */
using System;
using Microsoft.Extensions.Logging;
using Talaryon.Toolbox.Extensions.MAL;
using Talaryon.Toolbox.Models.MAL;

namespace WelteLio.Shared.Services.MAL
{
    /// <summary>
    /// Factory implementation for creating MAL clients
    /// </summary>
    public class MalClientFactory : IMalClientFactory
    {
        private readonly ILogger<MalClientFactory> _logger;

        public MalClientFactory(ILogger<MalClientFactory>? logger = null)
        {
            // The null-forgiving operator only silences the compiler, so _logger stays null when
            // no logger is passed; CreateClient therefore logs through ?.
            _logger = logger!;
        }

        public IMalClient CreateClient(string endpoint, string token, string? defaultModel = null)
        {
            if (string.IsNullOrEmpty(endpoint))
                throw new ArgumentException("Endpoint is required", nameof(endpoint));
            
            if (string.IsNullOrEmpty(token))
                throw new ArgumentException("Token is required", nameof(token));

            var options = new MalClientOptions
            {
                Endpoint = endpoint,
                Token = token,
                DefaultModel = defaultModel ?? "gpt-4"
            };

            var client = new MalClientWithDynamicToken(options, null);
            _logger?.LogInformation("Created MAL client for endpoint: {Endpoint}", endpoint);
            
            return client;
        }
    }
}
