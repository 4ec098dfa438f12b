/*
 * Names the HTTP header under which a caller's user token is sent.
 */
namespace WelteLio.Shared.Models.Notificator;

public static class NotificatorHeaders
{
    public const string UserToken = "X-User-Token";
}
