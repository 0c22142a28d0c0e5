/*
 * A persisted user account with profile fields, role, password, Step, vote flag and navigation
 * collections for what the user writes or receives. UserAssembler copies the profile fields and
 * Role into DTOs, but not Password or VoteEnabled. OnModelCreating configures only the
 * received-notifications relationship. The other collections rely on configuration elsewhere or on
 * EF Core conventions.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class User : DateAction
    {
        /// <summary>
        /// UserId is a string primary key, and both Supporter and Vote refer to it through their
        /// string UserId.
        /// </summary>
        [Key]
        public string UserId { get; set; }
        public string Firstname { get; set; }
        public string Lastname { get; set; }
        public string Title { get; set; }
        public string Biography { get; set; }
        public string Bibliography { get; set; }
        public string TrainingSchool { get; set; }
        public string Organisation { get; set; }
        public string PhoneNumber { get; set; }
        public string Email { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Department { get; set; }
        public string Avatar { get; set; }
        public Role Role { get; set; }
        public string Password { get; set; }
        public int Step { get; set; }
        public bool VoteEnabled { get; set; }

        public ICollection<Article> Articles { get; set; }
        public ICollection<Contributor> Contributors { get; set; }
        public ICollection<Notification> NotificationsSent { get; set; }
        public ICollection<Notification> NotificationsReceived { get; set; }
        public ICollection<Document> BibliographySources { get; set; }
        public ICollection<Comment> Comments { get; set; }
        public ICollection<Follower> Followers { get; set; }
        public ICollection<Annotation> Annotations { get; set; }
        public ICollection<AnnotationItem> AnnotationItems { get; set; }
        public ICollection<LikeCommentaire> LikeCommentaires { get; set; }
        public ICollection<LikeAnnotationItem> LikeAnnotationItems { get; set; }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<User>(e =>
            {
                // User holds two Notification collections, so this pins NotificationsReceived to
                // Notification.Receiver through ReceiverId. Deleting a user cascades to the
                // notifications they received.
                e.HasMany(u => u.NotificationsReceived)
                    .WithOne(x => x.Receiver)
                    .HasForeignKey(n => n.ReceiverId)
                    .OnDelete(DeleteBehavior.Cascade);
            });
        }
    }
}
