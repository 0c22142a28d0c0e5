/*
 * Stores one user's Like flag on an annotation item in the LikeAnnotationItems table, linked both
 * to the User and to the AnnotationItem.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class LikeAnnotationItem : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string UserId { get; set; }
        public virtual User User { get; set; }
        public long? AnnotationItemId { get; set; }
        public virtual AnnotationItem AnnotationItem { get; set; }
        public bool Like { get; set; }

        public LikeAnnotationItem() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<LikeAnnotationItem>(entity =>
            {
                entity.ToTable("LikeAnnotationItems");

                // This fluent composite key overrides the [Key] on Id, so each (UserId,
                // AnnotationItemId) pair holds only one row. A user who changes their mind updates
                // Like instead of adding a row. The key also makes AnnotationItemId NOT NULL
                // despite its long? type.
                entity.HasKey(l => new { l.UserId, l.AnnotationItemId });

                entity.Property(u => u.UserId).HasColumnType("varchar(80)");

                entity.HasOne(l => l.User)
                    .WithMany(u => u.LikeAnnotationItems)
                    .HasForeignKey(l => l.UserId);

                entity.HasOne(l => l.AnnotationItem)
                    .WithMany(c => c.LikeAnnotationItems)
                    .HasForeignKey(l => l.AnnotationItemId);
                
            });

            OnModelUpdating(modelBuilder);
        }
    }
}
