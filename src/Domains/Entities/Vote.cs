/*
 * Stores one user's vote on an article: whether it approves, and a comment. ArticleAssembler reads
 * these through Article.Votes for VoteCount, VoteApprovedCount and HasVoted. OnModelCreating links
 * each vote to its user with cascade delete and to its article through Article.Votes.
 */
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Vote : DateAction
    {
        [Key]
        public long Id { get; set; }
        public bool IsAproved { get; set; }

        public long ArticleId { get; set; }
        public virtual Article Article { get; set; }

        public string UserId { get; set; }
        public virtual User User { get; set; }

        public string Comment { get; set; }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Vote>(e =>
            {
                // WithMany() leaves User without a Votes collection, and deleting a user deletes
                // their votes.
                e.HasOne(v => v.User)
                    .WithMany()
                    .HasForeignKey(u => u.UserId)
                    .OnDelete(DeleteBehavior.Cascade);

                e.HasOne(v => v.Article)
                    .WithMany(u => u.Votes)
                    .HasForeignKey(u => u.ArticleId);
            });
        }
    }
}
