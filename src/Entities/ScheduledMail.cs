/*
 * EF Core entity for one email queued to go out at ScheduledSendDate. It holds the sender, the
 * receivers, the content, and the delivery record kept in Status, NumberOfAttempts and Log. Its
 * static mapping hook is empty, so the columns come from attributes and conventions.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using Microsoft.EntityFrameworkCore;

using Com.Brimedor.Domains.Enums;

namespace Com.Brimedor.Entities;
public class ScheduledMail {
    [Key]
    public Int64 Id { get; set; }
    public string? Subject { get; set; }
    public string? Content { get; set; }
    public string? Attachment { get; set; }
    public string? NameSender { get; set; }
    public string? EmailSender { get; set; }
    /// <summary>
    /// Required makes this column non-nullable; Description attributes are metadata only and
    /// enforce neither the format nor the limits they state.
    /// </summary>
    [Required]
    [Description("email address separated with comma")]
    public string EmailReceivers { get; set; } = null!;
    [Required]
    public DateTime ScheduledSendDate { get; set; }
    [Description("1: in progress, 2: sent, 3: failed")]
    public MailStatus Status { get; set; }
    public string? Log { get; set; }
    [Description("max attemps of sending: 3")]
    public int NumberOfAttempts { get; set; }
    public DateTime CreationDate { get; set; }

    /// <summary>
    /// Called from BrimedorContext.OnModelCreating. Mapping for this entity goes here.
    /// </summary>
    public static void OnModelCreating(ModelBuilder modelBuilder) {

    }
}
