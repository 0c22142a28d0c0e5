/*
 * Mutable holder for an optional mail subject and content.
 */
namespace Com.Brimedor.Domains.Dtos;

public class MailContentDto
{
  public string? Subject { get; set; }
  public string? Content { get; set; }
}
