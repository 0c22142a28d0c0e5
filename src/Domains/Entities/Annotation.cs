/*
 * Maps an annotation to the Annotations table with EF Core. Each annotation has a required text
 * body, an optional identifier of at most 250 characters, and many-to-one links to one Article and
 * to the User who created it. OnModelCreating ends by passing the same ModelBuilder to
 * OnModelUpdating from the DateAction base.
 */
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Annotation : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string? AnnotationId { get; set; }
        public string? AnnotationText { get; set; }
        public long ArticleId { get; set; }
        public virtual Article Article { get; set; }
        public string? CreatedBy { get; set; }
        public virtual User Creator { get; set; }
        public ICollection<AnnotationItem> AnnotationItems { get; set; }
        public Annotation() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Annotation>(entity =>
            {
                entity.ToTable("Annotations");

                entity.Property(e => e.AnnotationId)
                    .HasMaxLength(250);

                // AnnotationText is nullable in C#, but IsRequired makes the column NOT NULL, so
                // the database rejects an annotation saved with null text.
                entity.Property(e => e.AnnotationText)
                    .IsRequired()
                    .HasColumnType("text");
                    
                entity.Property(e => e.CreatedBy)
                    .HasColumnType("varchar(80)");

                entity.HasIndex(e => e.ArticleId, "FK_Annotations_Articles");

                entity.HasIndex(e => e.CreatedBy, "FK_Annotations_Users");

                entity.HasOne(d => d.Article)
                    .WithMany(p => p.Annotations)
                    .HasForeignKey(d => d.ArticleId);

                // CreatedBy is nullable, so this link is optional. ArticleId is a non-nullable
                // long, which makes the Article link above required.
                entity.HasOne(d => d.Creator)
                    .WithMany(p => p.Annotations)
                    .HasForeignKey(d => d.CreatedBy);
            });

            OnModelUpdating(modelBuilder);
        }
    }
}
