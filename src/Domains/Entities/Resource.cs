/*
 * Maps a labelled resource to the table "Resources", a name built from the class name plus 's'.
 */
using Microsoft.EntityFrameworkCore;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Com.Brimedor.Domains.Entities
{
    public class Resource
    {
        [Key]
        public long Id { get; set; }
        public string Label { get; set; }
        public DateTime CreatedAt { get; set; }
        
        public static void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<Resource>(entity =>
            {
                entity.ToTable(nameof(Resource) + 's');
                // NOW() is a database-side default. EF Core leaves CreatedAt out of the insert
                // while it still holds default(DateTime), so the database fills it, and any other
                // value is written as given.
                entity.Property(c => c.CreatedAt).HasDefaultValueSql("NOW()");
            });
        }
    }
}
