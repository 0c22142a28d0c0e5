/*
 * Records one user's funding of an article, with the amount and a Stripe payment id.
 * OnModelCreating links each row to User without an inverse collection. It also has the database
 * reject amounts under 5 through a check constraint named Supporter_Amount, so 4.99 fails while 5
 * is stored.
 */
using Com.Brimedor.Models;
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Supporter : DateAction
    {
        [Key]
        public long Id { get; set; }

        public string UserId { get; set; }
        public virtual User User { get; set; }

        public float FundAmount { get; set; }

        public long ArticleId { get; set; }

        public virtual Article Article { get; set; }

        public string StripePaymentId { get; set; }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Supporter>(e =>
            {
                e.HasOne(s => s.User)
                    .WithMany()
                    .HasForeignKey(s => s.UserId);

                e.HasCheckConstraint(nameof(Supporter) + "_Amount", "\"FundAmount\" >= 5");
                e.Property(e => e.FundAmount).HasPrecision(6, 2); // support un maximum de 9999.99 
            });
        }
    }
}
