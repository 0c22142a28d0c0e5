/*
 * Maps a file record, made of a name, a path, an optional source URL and a type, owned by a
 * required UserId. Separate nullable keys point at an Article, a Comment, a Contributor and an
 * AnnotationItem, so one model serves attachments for each of them. Only the Comment link is
 * configured here, with cascade delete, and the other links follow EF Core conventions.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Document : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string Name { get; set; }
        public string Path { get; set; }
        public string? SourceUrl { get; set; }
        public long? ArticleId { get; set; }
        public virtual Article? Article { get; set; }
        public long? CommentId { get; set; }
        public virtual Comment? Comment { get; set; }
        public long? ContributorId { get; set; }
        public virtual Contributor? Contributor { get; set; }
        public long? AnnotationItemId { get; set; }
        public virtual AnnotationItem? AnnotationItem { get; set; }
        public string UserId { get; set; }
        public virtual User? User { get; set; }
        public DocumentType? Type { get; set; }

        public Document() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Document>(entity =>
            {

                // UserId is declared without ?, so the owning user is required even though the
                // User navigation itself is nullable.
                entity.Property(u => u.UserId).HasColumnType("varchar(80)");

                // Deleting a comment cascades to its documents, the ones of Comment.CommentDocuments.
                entity.HasOne(d => d.Comment)
                .WithMany(c => c.CommentDocuments)
                .HasForeignKey(d => d.CommentId)
                .OnDelete(DeleteBehavior.Cascade);
                

            });

            OnModelUpdating(modelBuilder);
        }
        
    }

   
}
