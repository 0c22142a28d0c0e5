/*
 * Holds a slimmer article view than ArticleDto: a light owner summary instead of the full user,
 * and a background image URL instead of a cover image. It has no contributor, supporter, follower,
 * comment-count or source-draft members, and it takes its dates from DateActionDto.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos;

public record ArticleLightDto : DateActionDto
{
  public long Id { get; init; }
  public string? BackgroundImageUrl { get; init; }
  public string? Description { get; init; }
  public float FundingAmount { get; init; }
  public float FundingCollected { get; init; }
  public string? Status { get; init; }
  public string StatusLabel { get; init; }
  public string? Title { get; init; }
  public ThemeDto? Theme { get; init; }
  public UserLightDto? Owner { get; init; }
  public string Regime { get; init; }
  public bool IsFundingRequest { get; init; }
  public List<string> Formats { get; init; } = [];
  public string? OtherFormat { get; init; }
  public List<string>? Resources { get; init; } = [];
  public string? OtherResource { get; init; }
  public List<DocumentDto> Documents { get; init; } = [];
  /// <summary>
  /// Unlike Documents and the members above it, Sources and every member below it have public
  /// setters, so they can be changed after the record is built.
  /// </summary>
  public List<DocumentDto> Sources { get; set; } = [];
  public string? TitleDraft { get; set; }
  public string? CoverImageDraft { get; set; }
  public string? DescriptionDraft { get; set; }
  public string? ProposalId { get; set; }
  public string? DescriptionProposition { get; set; }
  public string? TokenUri { get; set; }
  public long? TokenId { get; set; }
  public bool HasVoted { get; set; } = false;
  public int VoteCount { get; set; } = 0;
  public int VoteApprovedCount { get; set; } = 0;
  public DateTime? StartDate { get; set; }
  public string? VideoUrl { get; set; }
  public string? AudioUrl { get; set; }
}
