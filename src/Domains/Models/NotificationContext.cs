using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Models;

/// <summary>
/// A notification to send to one user, on behalf of the caller.
/// </summary>
public class NotificationContext
{
    public string Message { get; set; }
    public string UserId { get; set; }
    public NotificationType Type { get; set; }
}
