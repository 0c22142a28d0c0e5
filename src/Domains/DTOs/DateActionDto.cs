/*
 * Base record with creation, update and deletion dates; only CreatedAt is non-nullable.
 */
namespace Com.Brimedor.Domains.Dtos;

public record DateActionDto
{
  public DateTime CreatedAt { get; set; }
  public DateTime? UpdatedAt { get; set; }
  public DateTime? DeletedAt { get; set; }
}
