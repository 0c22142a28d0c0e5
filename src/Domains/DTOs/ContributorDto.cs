/*
 * Describes a contributor to an article with name, email, offered resource, links, an optional
 * user and article summary, a status and documents; every member is settable, and both lists start
 * empty.
 */
using System.ComponentModel.DataAnnotations;
using Com.Brimedor.Domains.DTOs;

namespace Com.Brimedor.Domains.Dtos;

public record ContributorDto
{
  public long Id { get; set; }
  public string? Fullname { get; set; }
  public string? Email { get; set; }
  public string? Resource { get; set; }
  public List<string> Links { get; set; } = [];
  public UserLightDto? User { get; set; }
  public ArticleLightDto? Article { get; set; }
  public string? Status { get; set; }
  public List<DocumentDto> ContributorDocuments { get; set; } = [];
}
