/*
 * Mutable holder for optional subject and content strings, the same shape as MailContentDto.
 */
namespace Com.Brimedor.Domains.Dtos;

public class NotifContentDto
{
  public string? Subject { get; set; }
  public string? Content { get; set; }
}
