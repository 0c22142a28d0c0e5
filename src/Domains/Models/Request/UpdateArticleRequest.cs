/*
 * Extends ArticleRequest with a Status string checked against the Status enum and an optional
 * CoverBase64Draft string.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class UpdateArticleRequest : ArticleRequest
{
    [EnumValuesValidation(typeof(Status))]
    public string Status { get; set; } = null!;
    public string? CoverBase64Draft { get; set; }
}
