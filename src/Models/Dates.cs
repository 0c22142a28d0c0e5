/*
 * Record holding three timestamps, so equality compares their values, not references.
 */
using System;
namespace Com.Brimedor.Models;

public record Dates {
    public DateTime CreatedAt { get; set; }
    public DateTime? UpdatedAt { get; set; }
    public DateTime? DeletedAt { get; set; }
}
