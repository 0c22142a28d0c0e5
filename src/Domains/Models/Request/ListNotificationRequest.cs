/*
 * Extends PaginationRequest with notification filters; the nullable booleans can stay null, which
 * keeps an absent filter apart from false.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class ListNotificationRequest : PaginationRequest
{
    [EnumValuesValidation(typeof(NotificationCategory))]
    public List<string> Category { get; set; }
    
    public bool? OnlyProjectNotifications { get; set; }
    
    public bool? IsRead { get; set; }
}
