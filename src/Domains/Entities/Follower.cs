/*
 * Records that a User follows an Article, in the Followers table. Unlike the DateAction entities,
 * it keeps its own CreatedAt, and its configuration makes no OnModelUpdating call.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Follower
    {
        [Key]
        public long Id { get; set; }
        public string UserId { get; set; }
        public virtual User User { get; set; }
        public long ArticleId { get; set; }
        public virtual Article Article { get; set; }
        /// <summary>
        /// CreatedAt has no database default here, so it must be set before saving, or it is stored
        /// as the default DateTime value.
        /// </summary>
        public DateTime CreatedAt { get; set; }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Follower>(entity =>
            {
                entity.ToTable("Followers");

                entity.Property(u => u.UserId).HasColumnType("varchar(80)");

                entity.HasOne(c => c.User)
                    .WithMany(u => u.Followers)
                    .HasForeignKey(c => c.UserId);

                entity.HasOne(c => c.Article)
                    .WithMany(a => a.Followers)
                    .HasForeignKey(c => c.ArticleId);
            });
        }
    }
}
