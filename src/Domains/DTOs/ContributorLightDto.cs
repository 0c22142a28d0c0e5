/*
 * Lighter contributor record without links or a user, keeping name, email, status, resource,
 * article summary and documents, all settable.
 */
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos;

public record ContributorLightDto
{
  public long Id { get; set; }
  public string? Fullname { get; set; }
  public string? Email { get; set; }
  public string? Status { get; set; }
  public string? Resource { get; set; }
  public ArticleLightDto? Article { get; set; }
  public List<DocumentDto> ContributorDocuments { get; set; } = [];
}
