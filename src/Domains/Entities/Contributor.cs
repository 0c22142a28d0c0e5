/*
 * Maps an article contributor to the Contributors table. It ties a required User to an Article and
 * stores a Status, a full name, an email and an optional resource.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Contributor : DateAction
    {
        [Key]
        public long Id { get; set; }
        public string UserId { get; set; }
        public User User { get; set; }
        public long ArticleId { get; set; }
        public Article Article { get; set; }
        public Status Status { get; set; }
        public string? Resource { get; set; }
        public string Fullname { get; set; }
        public string Email { get; set; }
        public IList<string>? Links { get; set; }
        public ICollection<Document> ContributorDocuments { get; set; }
        public Contributor() { }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Contributor>(entity =>
            {
                entity.ToTable("Contributors");

                // Resource is listed with no facets, so it keeps the default column mapping for a
                // nullable string.
                entity.Property(e => e.Resource);

                entity.Property(u => u.UserId).HasColumnType("varchar(80)");

                entity.HasOne(d => d.User)
                    .WithMany(p => p.Contributors)
                    .HasForeignKey(d => d.UserId);

                // No foreign key is named for Article. EF Core finds ArticleId by its name, and
                // because it is a non-nullable long, the link is required.
                entity.HasOne(c => c.Article)
                    .WithMany(a => a.Contributors);
            });

            OnModelUpdating(modelBuilder);

        }
    }
}
