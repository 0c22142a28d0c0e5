/*
 * Generic page wrapper: Rows, the page position and the row counters, all set by the code that
 * builds it.
 */
namespace Com.Brimedor.Models.Response;

public class PaginationResult<T> {
    public IEnumerable<T>? Rows { get; set; }
    public int CurrentPage { get; set; }
    public int PageCount { get; set; }
    public int PageSize { get; set; }
    public int RowCount { get; set; }
    public int TotalRowCount { get; set; }
}
