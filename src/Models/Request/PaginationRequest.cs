/*
 * Paging input: Page and PageSize plus a nullable Pagination flag.
 */
namespace Com.Brimedor.Models.Request;

public class PaginationRequest {
    public bool? Pagination { get; set; }
    public int PageSize { get; set; }
    public int Page { get; set; }
}
