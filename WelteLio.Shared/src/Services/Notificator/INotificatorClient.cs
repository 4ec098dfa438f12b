/*
 * Sends a notification for the user whose token is passed, returning whether delivery succeeded
 * and any error text.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using WelteLio.Shared.Models.Notificator;

namespace WelteLio.Shared.Services.Notificator;

public interface INotificatorClient
{
    Task<NotificationResponse> SendAsync(NotificationRequest request, string userToken, CancellationToken cancellationToken = default);
}
