/*
 * Immutable theme reference holding a numeric id and an optional name, compared by value.
 */
namespace Com.Brimedor.Domains.Dtos;

public record ThemeDto
{
  public long Id { get; init; }
  public string? Name { get; init; }
}
