/*
 * Stores one user's Like flag on a comment in the LikeCommentaires table, with the same layout as
 * LikeAnnotationItem but pointing at Comment.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class LikeCommentaire : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string UserId { get; set; }
        public virtual User User { get; set; }
        public long? CommentId { get; set; }
        public virtual Comment Comment { get; set; }
        public bool Like { get; set; }

        public LikeCommentaire() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LikeCommentaire>(entity =>
            {
                entity.ToTable("LikeCommentaires");

               
                // As in LikeAnnotationItem, this composite key replaces the [Key] on Id and allows
                // one row per user and comment. A second row for the same pair fails as a
                // duplicate key, and the key makes CommentId NOT NULL.
                entity.HasKey(l => new { l.UserId, l.CommentId });

                entity.Property(u => u.UserId).HasColumnType("varchar(80)");

                entity.HasOne(l => l.User)
                    .WithMany(u => u.LikeCommentaires)
                    .HasForeignKey(l => l.UserId);

                entity.HasOne(l => l.Comment)
                    .WithMany(c => c.LikeCommentaires)
                    .HasForeignKey(l => l.CommentId);

            });

            OnModelUpdating(modelBuilder);
        }
    }
}
