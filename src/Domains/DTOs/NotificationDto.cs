/*
 * Describes one notification with subject, content, type, category, optional sender and receiver,
 * and its creation and read times; only ArticleId can be set after construction.
 */
namespace Com.Brimedor.Domains.Dtos;

public record NotificationDto
{
  public long Id { get; init; }

  public string? Subject { get; init; }

  public string? Content { get; init; }

  public string? Type { get; init; }

  public string? Category { get; init; }

  public UserLightDto? Sender { get; init; }

  public UserLightDto? Receiver { get; init; }
  public DateTime CreatedAt { get; init; }
  public DateTime? ReadAt { get; init; }
  public long? ArticleId { get; set; }
}
