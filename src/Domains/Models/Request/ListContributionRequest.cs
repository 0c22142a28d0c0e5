/*
 * Extends PaginationRequest with contribution filters: search text, status names tied to the
 * Status enum, article, resources, user and owner.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class ListContributionRequest : PaginationRequest
{
    public string Search { get; set; }
    
    [EnumValuesValidation(typeof(Status))]
    public List<string> Status { get; set; }
    public long? ArticleId { get; set; }
    public List<string> Resources { get; set; } 
    public string UserId { get; set; }
    public string OwnerId { get; set; }
}
