/*
 * Maps a user comment on an article to the table "Comments", a name built from the class name plus
 * 's'. Each comment belongs to one Article through a required ArticleId and may belong to a User.
 * Its documents are linked from Document, which deletes them along with the comment.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Comment : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string Content { get; set; }
        public string? UserId { get; set; }
        public virtual User User { get; set; }
        public long ArticleId { get; set; }
        public virtual Article Article { get; set; }
        public ICollection<Document> CommentDocuments { get; set; }
        public ICollection<LikeCommentaire> LikeCommentaires { get; set; }
        public ICollection<Signalement> Signalements { get; set; }

        public Comment() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Comment>(entity =>
            {
                entity.ToTable(nameof(Comment) + 's');
                entity.Property(e => e.Content)
                .IsRequired()
                .HasColumnType("text");

                // UserId is a nullable varchar(80), so a comment can exist without a user.
                // ArticleId, a non-nullable long, makes the article link required.
                entity.Property(u => u.UserId).HasColumnType("varchar(80)");
                entity.HasOne(c => c.User)
                    .WithMany(u => u.Comments)
                    .HasForeignKey(c => c.UserId);

                entity.HasOne(c => c.Article)
                .WithMany(a => a.Comments)
                .HasForeignKey(c => c.ArticleId);
            });
            
            OnModelUpdating(modelBuilder);
        }
    }
}
