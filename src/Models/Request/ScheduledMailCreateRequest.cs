/*
 * Request to schedule a mail: all receivers in one comma-separated string, a required Delay, and a
 * Language alongside the content.
 */
using System.ComponentModel.DataAnnotations;
namespace Com.Brimedor.Models.Request;

public class ScheduledMailCreateRequest {
    public string? Subject { get; set; }
    public string Content { get; set; } = null!;
    public string? NameSender { get; set; }
    public string? EmailSender { get; set; }
    // separated by comma
    [Required]
    public string EmailReceivers { get; set; } = null!;
    public string? Attachment { get; set; }
    public string Language { get; set; } = null!;
    [Required]
    public int Delay { get; set; }
}
