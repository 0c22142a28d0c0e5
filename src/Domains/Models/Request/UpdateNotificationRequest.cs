/*
 * Extends NotificationRequest with a status name tied to the Status enum.
 */
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Models.Request;

public class UpdateNotificationRequest : NotificationRequest
{
    [EnumValuesValidation(typeof(Status))]
    public string Status { get; set; }
}
