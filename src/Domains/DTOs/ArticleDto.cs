/*
 * Carries the full view of an article as a record built on DateActionDto, which supplies its
 * creation, update and deletion dates. It groups funding figures, owner, contributors, supporters,
 * followers, format and resource choices, draft fields, proposal and token data, and vote tallies.
 * Init-only members are fixed once the record is built, while members with public setters can
 * still be assigned afterwards.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos;

public record ArticleDto : DateActionDto
{
  public long Id { get; init; }
  public string? CoverImage { get; init; }
  public string? Description { get; init; }
  public float FundingAmount { get; init; }
  public float FundingCollected { get; init; }
  public string Status { get; init; }
  public string StatusLabel { get; init; }
  public UserDto Owner { get; init; }
  public List<UserLightDto> Contributors { get; init; }
  public List<UserLightDto> Supporters { get; init; }
  public List<UserLightDto> Followers { get; init; }
  public int CommentCount { get; init; }
  public string Title { get; init; }
  public ThemeDto? Theme { get; init; }
  public string Regime { get; init; }
  public bool IsFundingRequest { get; init; }
  /// <summary>
  /// The collections start empty rather than null, so a record built without them still has a list
  /// that can be iterated.
  /// </summary>
  public List<string> Formats { get; init; } = [];
  public string? OtherFormat { get; init; }
  /// <summary>
  /// Resources is nullable despite its empty default, so a null can still be assigned here at
  /// construction.
  /// </summary>
  public List<string>? Resources { get; init; } = [];
  public string? OtherResource { get; init; }
  public List<DocumentDto> Documents { get; init; } = [];
  public List<DocumentDto> Sources { get; set; } = [];
  public string? TitleDraft { get; set; }
  public string? CoverImageDraft { get; set; }
  public string? DescriptionDraft { get; set; }
  public List<DocumentDto> SourcesDraft { get; set; } = [];
  public string? ProposalId { get; set; }
  public string? DescriptionProposition { get; set; }
  public string? TokenUri { get; set; }
  public long? TokenId { get; set; }
  public DateTime? StartDate { get; set; }
  public bool HasVoted { get; set; } = false;
  public int VoteCount { get; set; } = 0;
  public int VoteApprovedCount { get; set; } = 0;
  public string? VideoUrl { get; set; }
  public string? AudioUrl { get; set; }
}
