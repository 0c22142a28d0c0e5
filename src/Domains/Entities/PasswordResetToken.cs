/*
 * Maps a password reset token to the PasswordResetTokens table: a token string for a UserId, a
 * used flag and an expiry time. UserId is a plain column, with no navigation or foreign key
 * configured.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class PasswordResetToken
    {
        [Key]
        public long Id { get; set; }
        public string UserId { get; set; }
        public string Token { get; set; }
        public bool IsUsed { get; set; }
        public DateTime ExpirationDateTime { get; set; }

        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<PasswordResetToken>(entity =>
            {
                entity.ToTable("PasswordResetTokens");
                // Each explicit column name equals its property name, which is the name EF Core
                // would choose anyway.
                entity.Property(e => e.Token).HasColumnName("Token");
                entity.Property(e => e.IsUsed).HasColumnName("IsUsed");
                entity.Property(e => e.ExpirationDateTime).HasColumnName("ExpirationDateTime");
            });
        }
    }
}
