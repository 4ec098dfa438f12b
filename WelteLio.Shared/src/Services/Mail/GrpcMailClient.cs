/*
 * Exposes mail operations (accounts, folders, search, read, thread, headers, move, delete, mark)
 * over gRPC and returns each result as a MailReply. Every public method builds a typed request
 * that carries the caller's token and hands two lambdas to Run: one that issues the call and one
 * that turns the response into an (error, value) pair. Run resolves the gRPC client fresh on each
 * call, then issues the call and reads the response. An error in the response becomes an error
 * reply. Only RpcException is turned into a generic error reply; any other exception reaches the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Grpc.Core;
using Microsoft.Extensions.Logging;
using WelteLio.Grpc;
using WelteLio.Shared.Clients;
using WelteLio.Shared.Grpc.Clients;
using WelteLio.Shared.Models.Mail;

namespace WelteLio.Shared.Services.Mail;

/// <summary>
/// <see cref="IMailClient"/> backed by the gRPC channel to the mail host, using the generated
/// <see cref="MailGrpcClient"/>. The caller's token rides in the typed request body. Transport
/// failures degrade to an error-shaped <see cref="MailReply{T}"/>.
/// </summary>
public sealed class GrpcMailClient : IMailClient
{
    /// <summary>
    /// Invoked once per operation inside Run. With the factory constructor, each invocation asks
    /// the factory for MailGrpcClient and casts it to IMailGrpc.
    /// </summary>
    private readonly Func<CancellationToken, Task<IMailGrpc>> _resolve;
    private readonly IGrpcClientFactory _factory;
    /// <summary>
    /// Optional. When null, transport failures still become error replies but nothing is logged,
    /// because of the null-conditional call in Run.
    /// </summary>
    private readonly ILogger<GrpcMailClient>? _logger;

    /// <param name="factory">resolves the <see cref="MailGrpcClient"/> from the shared gRPC factory.</param>
    public GrpcMailClient(IGrpcClientFactory factory, ILogger<GrpcMailClient>? logger = null)
        : this(async ct => (IMailGrpc)await factory.ByType<MailGrpcClient>(ct), logger)
    {
        _factory = factory;
    }

    /// <summary>Test seam: resolve the gRPC client lazily.</summary>
    public GrpcMailClient(Func<CancellationToken, Task<IMailGrpc>> resolve, ILogger<GrpcMailClient>? logger = null)
    {
        _resolve = resolve;
        _logger = logger;
    }

    /// <inheritdoc />
    public Task<MailReply<List<MailAccountInfo>>> AccountsAsync(string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.ListAccountsAsync(new GrpcMailAccountsRequest { UserToken = userToken }, ct),
            r => (r.Error, r.Accounts.Select(a => a.ToModel()).ToList()), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<List<MailFolderInfo>>> FoldersAsync(string account, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.ListFoldersAsync(
                new GrpcMailFoldersRequest { UserToken = userToken, Account = account ?? string.Empty }, ct),
            r => (r.Error, r.Folders.Select(f => f.ToModel()).ToList()), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<MailSearchResponse>> SearchAsync(MailSearchRequest request, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.SearchAsync(request.ToGrpc(userToken), ct),
            r => (r.Error, new MailSearchResponse
            {
                Items = r.Items.Select(i => i.ToModel()).ToList(),
                Next = string.IsNullOrEmpty(r.Next) ? null : r.Next,
                Total = r.HasTotal ? r.Total : null
            }), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<List<MailMessage>>> ReadAsync(MailReadRequest request, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.ReadAsync(request.ToGrpc(userToken), ct),
            r => (r.Error, r.Messages.Select(m => m.ToModel()).ToList()), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<MailThread>> ThreadAsync(string account, string id, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.ThreadAsync(new GrpcMailThreadRequest
            {
                UserToken = userToken,
                Account = account ?? string.Empty,
                Id = id
            }, ct),
            r => (r.Error, new MailThread { Id = r.Id, Messages = r.Messages.Select(m => m.ToModel()).ToList() }), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<List<MailSummary>>> HeadersAsync(MailHeadersRequest request, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.HeadersAsync(request.ToGrpc(userToken), ct),
            r => (r.Error, r.Messages.Select(m => m.ToModel()).ToList()), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<MailChangeResult>> MoveAsync(MailMoveRequest request, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) =>
        {
            // ToGrpc fills the fields shared with other requests. The target folder is set
            // afterwards, and a null Folder is sent as an empty string.
            var grpc = request.ToGrpc(userToken);
            grpc.Folder = request.Folder ?? string.Empty;
            return mail.MoveAsync(grpc, ct);
        }, r => (r.Error, r.ToModel()), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<MailChangeResult>> DeleteAsync(MailIdsRequest request, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) => mail.DeleteAsync(request.ToGrpc(userToken), ct),
            r => (r.Error, r.ToModel()), cancellationToken);

    /// <inheritdoc />
    public Task<MailReply<MailChangeResult>> MarkAsync(MailMarkRequest request, string userToken, CancellationToken cancellationToken = default) =>
        Run(userToken, (mail, ct) =>
        {
            // The read/unread flag is copied onto the request after ToGrpc has filled the shared
            // fields.
            var grpc = request.ToGrpc(userToken);
            grpc.MarkRead = request.Read;
            return mail.MarkAsync(grpc, ct);
        }, r => (r.Error, r.ToModel()), cancellationToken);

    /// <summary>Resolve → call → read, folding transport failure into an error reply.</summary>
    private async Task<MailReply<T>> Run<TResponse, T>(string userToken,
        Func<IMailGrpc, CancellationToken, Task<TResponse>> call,
        Func<TResponse, (GrpcMailError Error, T Value)> read, CancellationToken cancellationToken)
    {
        // Resolution sits inside the try, so an RpcException thrown while resolving the client is
        // handled like one thrown by the call.
        try
        {
            // Resolve, then call, then read, in that order, with the same token passed to both.
            // The read lambda runs on every response, so mapped items are built even when Error is
            // set. An exception from the mapping is not caught here.
            var (error, value) = read(await call(await _resolve(cancellationToken), cancellationToken));
            // The error field alone decides the outcome. For example, a search response with Error
            // set and ten items yields an error reply, and the ten items are dropped.
            return error is null ? MailReply.Ok(value) : MailReply.Error<T>(error);
        }
        catch (RpcException ex)
        {
            // The status code is only logged, never returned, so the caller cannot tell one gRPC
            // status from another.
            _logger?.LogWarning(ex, "Mail gRPC call failed ({Status})", ex.StatusCode);
            // This fixed message is returned for every RpcException, whatever its status,
            // including statuses such as PermissionDenied.
            return MailReply.Error<T>("The Mail host is unreachable right now.");
        }
    }
}
