/*
 * Exposes a gRPC vault service's ecosystem-secret, user-secret and key-ring operations through one
 * private helper. Each public method passes `Call` a lambda that invokes the matching stub method
 * with the `CallOptions` it is given. `Call` checks that `ServiceClient` is set and hands the
 * lambda to the inherited `ExecuteWithTokenRetryAsync`, which supplies those options.
 * `ServiceClient` must therefore be set before any operation is called, or an
 * `InvalidOperationException` is thrown.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using WelteLio.Grpc;
using WelteLio.Shared.Grpc.Clients;
using VaultServiceGrpcClient = WelteLio.Grpc.VaultServiceGrpc.VaultServiceGrpcClient;

namespace WelteLio.Shared.Clients
{
    public class VaultClient : GrpcServiceClientBase<VaultServiceGrpcClient>, IVaultGrpc
    {
        /// <summary>
        /// Unlike the other constructor, this one gives the base no token manager, channel manager
        /// or logger.
        /// </summary>
        public VaultClient() : base("Vault", null) { }

        public VaultClient(GrpcTokenManager tokenManager, GrpcChannelManager channelManager, ILogger<VaultClient>? logger = null)
            : base(tokenManager, channelManager, "Vault", logger) { }

        protected override VaultServiceGrpcClient CreateServiceClient(global::Grpc.Net.Client.GrpcChannel channel)
            => new(channel);

        /// <summary>
        /// Only the `ResponseAsync` task of each unary call is returned, so response headers and
        /// trailers are not exposed to callers. If the base invokes the delegate more than once,
        /// each invocation starts a new call on the captured stub.
        /// </summary>
        private Task<TResponse> Call<TResponse>(
            Func<VaultServiceGrpcClient, CallOptions, AsyncUnaryCall<TResponse>> call,
            CancellationToken cancellationToken)
        {
            if (ServiceClient == null)
                throw new InvalidOperationException("Client not initialized. Call InitializeAsync first.");
            // The local copy keeps the lambda bound to the stub checked above, even if
            // `ServiceClient` is reassigned later.
            var client = ServiceClient;
            return ExecuteWithTokenRetryAsync(options => call(client, options).ResponseAsync, cancellationToken);
        }

        /// <summary>
        /// The request is captured by the lambda, so a repeated invocation sends the same request
        /// object.
        /// </summary>
        public Task<GrpcGetEcosystemSecretResponse> GetEcosystemSecretAsync(GrpcGetEcosystemSecretRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.GetEcosystemSecretAsync(request, o), cancellationToken);

        public Task<GrpcPutEcosystemSecretResponse> PutEcosystemSecretAsync(GrpcPutEcosystemSecretRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.PutEcosystemSecretAsync(request, o), cancellationToken);

        public Task<GrpcDeleteEcosystemSecretResponse> DeleteEcosystemSecretAsync(GrpcDeleteEcosystemSecretRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.DeleteEcosystemSecretAsync(request, o), cancellationToken);

        public Task<GrpcListEcosystemSecretsResponse> ListEcosystemSecretsAsync(GrpcListEcosystemSecretsRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.ListEcosystemSecretsAsync(request, o), cancellationToken);

        public Task<GrpcGetUserSecretResponse> GetUserSecretAsync(GrpcGetUserSecretRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.GetUserSecretAsync(request, o), cancellationToken);

        public Task<GrpcPutUserSecretResponse> PutUserSecretAsync(GrpcPutUserSecretRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.PutUserSecretAsync(request, o), cancellationToken);

        public Task<GrpcDeleteUserSecretResponse> DeleteUserSecretAsync(GrpcDeleteUserSecretRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.DeleteUserSecretAsync(request, o), cancellationToken);

        public Task<GrpcListUserSecretsResponse> ListUserSecretsAsync(GrpcListUserSecretsRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.ListUserSecretsAsync(request, o), cancellationToken);

        /// <summary>
        /// Follows the same pattern as the secret operations, with no request-specific handling.
        /// </summary>
        public Task<GrpcSyncKeyRingResponse> SyncKeyRingAsync(GrpcSyncKeyRingRequest request, CancellationToken cancellationToken = default)
            => Call((c, o) => c.SyncKeyRingAsync(request, o), cancellationToken);
    }
}
