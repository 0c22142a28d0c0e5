/*
 * Maps a page's rows to another type while keeping its counts; null rows stay null.
 */
namespace Com.Brimedor.Models.Response;

public static class PaginationResultExtensions
{
    /// <summary>
    /// The same page with each row mapped.
    /// </summary>
    public static PaginationResult<TOut> Map<TIn, TOut>(this PaginationResult<TIn> page, Func<TIn, TOut> map) => new()
    {
        Rows = page.Rows?.Select(map).ToList(),
        CurrentPage = page.CurrentPage,
        PageCount = page.PageCount,
        PageSize = page.PageSize,
        RowCount = page.RowCount,
        TotalRowCount = page.TotalRowCount
    };
}
