/*
 * Extends PaginationRequest with article filters: search text, status names tied to the Status
 * enum, owner, theme and resources.
 */
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Models.Request;
using Com.Brimedor.Infrastructure.Helpers;

namespace Com.Brimedor.Domains.Models.Request;

public class ListArticleRequest : PaginationRequest
{
    public string Search { get; set; }
    
    [EnumValuesValidation(typeof(Status))]
    public List<string> Status { get; set; }
    public string OwnerId { get; set; }
    public long? ThemeId { get; set; }
    public List<string> Resources { get; set; }
}
