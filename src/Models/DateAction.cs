using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Models;

public class DateAction {
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime? DeletedAt { get; set; }

    /// <summary>
    /// Called at the end of each entity's own mapping: every entity that derives from DateAction
    /// gets NOW() as the database default of CreatedAt.
    /// </summary>
    public static void OnModelUpdating(ModelBuilder modelBuilder) {
        foreach (var entity in modelBuilder.Model.GetEntityTypes().Where(e => typeof(DateAction).IsAssignableFrom(e.ClrType)))
            modelBuilder.Entity(entity.ClrType).Property(nameof(CreatedAt)).HasDefaultValueSql("NOW()");
    }
}
