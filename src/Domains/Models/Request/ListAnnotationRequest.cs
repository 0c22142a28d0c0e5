/*
 * Adds an optional search text, an id filter and a history flag to the inherited paging fields.
 */
using Com.Brimedor.Models.Request;
namespace Com.Brimedor.Domains.Models.Request;

public class ListAnnotationRequest : PaginationRequest
{
    public string? Search { get; set; }
    public List<string>? AnnotationIds { get; set; }
    public bool ForHistory { get; set; }
}
