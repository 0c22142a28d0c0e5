/*
 * Maps one item of an annotation to the AnnotationItems table, with required text content, a
 * Status, a required parent Annotation and an optional author User. LikeAnnotationItem and
 * Signalement configure, from their own side, the links that fill LikeAnnotationItems and
 * Signalements. As in Annotation, configuration ends in OnModelUpdating.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class AnnotationItem : DateAction
    {
        [Key]
        public long Id { get; set; }
        public long AnnotationId { get; set; }
        public virtual Annotation Annotation { get; set; }
        public string? UserId { get; set; }
        public virtual User User { get; set; }
        public string Content { get; set; }
        public Status Status { get; set; }

        public ICollection<LikeAnnotationItem> LikeAnnotationItems { get; set; }
        public ICollection<Document> AnnotationItemDocuments { get; set; }
        public ICollection<Signalement> Signalements { get; set; }

        public AnnotationItem() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<AnnotationItem>(entity =>
            {
                entity.ToTable("AnnotationItems");

                entity.Property(e => e.Content)
                    .IsRequired()
                    .HasColumnType("text");

                entity.Property(e => e.UserId)
                    .HasColumnType("varchar(80)");

                // Each index name follows the foreign key it covers. AnnotationId is a
                // non-nullable long, so every item needs an existing Annotation, while a null
                // UserId leaves the item without an author.
                entity.HasIndex(e => e.AnnotationId, "FK_AnnotationItems_Annotations");

                entity.HasIndex(e => e.UserId, "FK_AnnotationItems_Users");

                entity.HasOne(d => d.Annotation)
                    .WithMany(p => p.AnnotationItems)
                    .HasForeignKey(d => d.AnnotationId);

                entity.HasOne(d => d.User)
                    .WithMany(p => p.AnnotationItems)
                    .HasForeignKey(d => d.UserId);
            });

            OnModelUpdating(modelBuilder);
        }
    }
}
