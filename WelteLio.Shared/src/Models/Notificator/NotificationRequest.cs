using System.ComponentModel.DataAnnotations;

namespace WelteLio.Shared.Models.Notificator;

/// <summary>A notification a service asks Notificator to deliver to the user whose token it sends.</summary>
public class NotificationRequest
{
    [Required] public string Title { get; set; } = string.Empty;
    [Required] public string Message { get; set; } = string.Empty;
}

/// <summary>Whether Notificator delivered it, and why not.</summary>
public class NotificationResponse
{
    public bool Success { get; set; }
    public string? Error { get; set; }
}
