/*
 * Declares asynchronous mail operations: listing accounts and folders, searching, reading,
 * fetching threads and headers, and moving, deleting or marking messages. Every call takes the
 * user's token and an optional cancellation token, and wraps its result in a MailReply of that
 * operation's type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Mail;

namespace WelteLio.Shared.Services.Mail;

public interface IMailClient
{
    Task<MailReply<List<MailAccountInfo>>> AccountsAsync(string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<List<MailFolderInfo>>> FoldersAsync(string account, string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<MailSearchResponse>> SearchAsync(MailSearchRequest request, string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<List<MailMessage>>> ReadAsync(MailReadRequest request, string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<MailThread>> ThreadAsync(string account, string id, string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<List<MailSummary>>> HeadersAsync(MailHeadersRequest request, string userToken, CancellationToken cancellationToken = default);

    /// <summary>
    /// Move, delete and mark each report a MailChangeResult rather than the affected messages
    /// themselves.
    /// </summary>
    Task<MailReply<MailChangeResult>> MoveAsync(MailMoveRequest request, string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<MailChangeResult>> DeleteAsync(MailIdsRequest request, string userToken, CancellationToken cancellationToken = default);

    Task<MailReply<MailChangeResult>> MarkAsync(MailMarkRequest request, string userToken, CancellationToken cancellationToken = default);
}
