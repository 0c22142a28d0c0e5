/*
 * Adds nothing to NotificationRequest; it only gives creation its own type.
 */
namespace Com.Brimedor.Domains.Models.Request;

public class CreateNotificationRequest : NotificationRequest
{
}
