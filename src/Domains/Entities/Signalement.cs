/*
 * Maps a report filed by a required User, with nullable links to a Comment and to an
 * AnnotationItem, a reason, a free-text other reason and a reporting status. It keeps its own
 * CreatedAt and UpdatedAt instead of inheriting DateAction.
 */
using Com.Brimedor.Domains.Enums;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Signalement
    {
        [Key]
        public long Id { get; set; }
        public ReportingReason? RaisonSignalement { get; set; }
        public string? AutreRaison { get; set; }
        public ReportingStatus Statut { get; set; }
        public string UserId { get; set; }
        public virtual User User { get; set; }
        public long? CommentId { get; set; }
        public virtual Comment? Comment { get; set; }
        public long? AnnotationItemId { get; set; }
        public virtual AnnotationItem? AnnotationItem { get; set; }
        public DateTime CreatedAt { get; set; }
        public DateTime? UpdatedAt { get; set; }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Signalement>(entity =>
            {
                entity.Property(u => u.UserId).HasColumnType("varchar(80)");

                entity.HasOne(d => d.User)
                .WithMany()
                .HasForeignKey(d => d.UserId);

                // CommentId is listed with no facets, so it keeps the default mapping for a
                // nullable long, and the Comment link stays optional.
                entity.Property(c => c.CommentId);

                entity.HasOne(d => d.Comment)
                .WithMany()
                .HasForeignKey(d => d.CommentId);
                

                // Only this link names its inverse, AnnotationItem.Signalements. The User and
                // Comment links above use WithMany() with no inverse collection.
                entity.HasOne(s => s.AnnotationItem)
                .WithMany(ai => ai.Signalements)
                .HasForeignKey(s => s.AnnotationItemId);
        
            });
        }
    }
    
}
