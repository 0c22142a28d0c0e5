/*
 * Base shape for the create and update notification requests: subject, content, an optional
 * category, and ids of an article, project, sender and receiver.
 */
using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Domains.Models.Request;

public class NotificationRequest
{
    public long Id { get; set; }
    
    public string Subject { get; set; }
    
    public string Content { get; set; }

    public NotificationCategory? Category { get; set; }
    
    public long? ArticleId { get; set; }
    
    public long? ProjectId { get; set; }
    
    public string SenderId { get; set; }
    
    public string ReceiverId { get; set; }
}
