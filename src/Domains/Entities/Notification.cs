/*
 * Maps a notification with a subject, content and category to the Notifications table. It may be
 * tied to an Article, a sending User and a receiving User. Sender and receiver are both optional,
 * so a notification may have neither. Its configuration makes no OnModelUpdating call.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Notification : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string Subject { get; set; }
        public string Content { get; set; }
        public NotificationCategory Category { get; set; }
        public virtual Article? Article { get; set; }
        public long? ArticleId { get; set; }
        public virtual User? Sender { get; set; }
        public string? SenderId { get; set; }
        public virtual User? Receiver { get; set; }
        public string? ReceiverId { get; set; }
        public DateTime? ReadAt { get; set; }

        public Notification() { }
        
        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Notification>(entity =>
            {
                entity.ToTable("Notifications");

                // Both user keys use the same varchar(80) type as the other User keys in these
                // entities. Both are nullable, so either side may be left empty.
                entity.Property(s => s.SenderId).HasColumnType("varchar(80)");
                entity.Property(r => r.ReceiverId).HasColumnType("varchar(80)");

                // User has two relationships to Notification, so each one names its inverse
                // collection explicitly. Without that, EF Core cannot tell NotificationsSent and
                // NotificationsReceived apart.
                entity.HasOne(ns => ns.Sender)
                    .WithMany(u => u.NotificationsSent)
                    .HasForeignKey(ns => ns.SenderId);

                entity.HasOne(nr => nr.Receiver)
                    .WithMany(u => u.NotificationsReceived)
                    .HasForeignKey(nr => nr.ReceiverId);
            });
        }
    }
}
