/*
 * Describes one comment with its author summary, like and dislike counts, source documents and
 * reports; only IsLikedOrDisliked can change after construction.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos;

public record CommentDto
{
  public long Id { get; init; }
  public string Content { get; init; }
  public UserLightDto User { get; init; }
  public int NbLike { get; init; }
  public int NbDislike { get; init; }
  public bool? IsLikedOrDisliked { get; set; }
  public List<DocumentDto> Sources { get; init; } = [];
  public List<SignalementDto> Signalements { get; init; } = [];
}
