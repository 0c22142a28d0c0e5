/*
 * Turns a query into one page plus counts by running a count query and then a page query.
 */
using Com.Brimedor.Infrastructure;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Domains;

/// <summary>
/// Paging over a query: pages start at 1 (0 reads as 1), and a size under 1 takes the default.
/// </summary>
public static class QueryExtensions
{
    /// <summary>
    /// Page 3 with size 10 skips 20 rows and takes 10; a page of 0 or below reads as 1.
    /// </summary>
    public static IQueryable<T> ApplyPaging<T>(this IQueryable<T> query, int page, int pageSize)
        => query.Skip((Math.Max(page, 1) - 1) * SizeOf(pageSize)).Take(SizeOf(pageSize));

    public static async Task<PaginationResult<T>> ToPaginationList<T>(this IQueryable<T> query, int page, int pageSize)
    {
        // The count runs on the whole filtered query before paging, making two database round
        // trips.
        var total = await query.CountAsync();
        var rows = await query.ApplyPaging(page, pageSize).ToListAsync();
        return new PaginationResult<T>
        {
            Rows = rows,
            CurrentPage = Math.Max(page, 1),
            PageSize = SizeOf(pageSize),
            PageCount = (total + SizeOf(pageSize) - 1) / SizeOf(pageSize),
            RowCount = rows.Count,
            TotalRowCount = total
        };
    }

    private static int SizeOf(int pageSize) => pageSize > 0 ? pageSize : Constants.DEFAULT_PAGE_SIZE;
}
