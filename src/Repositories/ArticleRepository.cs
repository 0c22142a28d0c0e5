/*
 * Queries articles for a filtered paged list, for single lookups with owner and theme, optionally
 * with votes, and for two selections of pending articles based on creation time. Every query runs
 * without tracking, so the results are read-only snapshots. One date selection uses server local
 * time and compares calendar dates; the other uses a UTC time window.
 */
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Enums;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public class ArticleRepository : RepositoryBase<Article>
{
    public ArticleRepository(BrimedorContext db) : base(db)
    {
    }

    /// <summary>
    /// Applies an optional title substring filter and an optional theme filter; no explicit
    /// ordering is set before paging.
    /// </summary>
    public async Task<PaginationResult<Article>> GetAllAsync(UserIdentity user, ListArticleRequest request)
    {
        var query = db.Set<Article>().AsNoTracking()
            .AsSplitQuery()
            .AsNoTracking();

        if (request.Search != null)
        {
            query = query.Where(a => a.Title!.Contains(request.Search!));
        }
        if (request.ThemeId != null) query = query.Where(a => a.ThemeId == request.ThemeId);

        return await query.ToPaginationList(request.Page, request.PageSize);
    }

    public async Task<Article> GetById(long id)
    {
        // SingleOrDefaultAsync returns null when the id is absent; the owner and theme are loaded
        // alongside.
        var dbArticle = await db.Set<Article>()
            .AsNoTracking()
            .Include(v => v.Owner)
            .Include(a => a.Theme)
            .Where(a => a.Id == id)
            .SingleOrDefaultAsync();

        return dbArticle!;
    }

    /// <summary>
    /// Same lookup as GetById, but it also loads the article's votes.
    /// </summary>
    public async Task<Article> GetArticleVote(long id)
    {
        var dbArticle = await db.Set<Article>()
            .AsNoTracking()
            .Include(v => v.Owner)
            .Include(a => a.Votes)
            .Include(a => a.Theme)
            .Where(a => a.Id == id)
            .SingleOrDefaultAsync();

        return dbArticle!;
    }

    public async Task<IEnumerable<Article>> ArticlesCreesIlYa7JoursOuPlus()
    {

        // This uses local time, unlike the UTC window in GetAllArticleWhichVotingDelayToRemind.
        var sevenDaysAgo = DateTime.Now.AddDays(-7);

        // Compares only calendar dates, so a run on the 10th returns pending articles created at
        // any hour on the 3rd.
        return await db.Set<Article>()
                       .AsNoTracking()
                       .Where(c => c.CreatedAt.Date == sevenDaysAgo.Date)
                       .Where(c => c.Status == Status.PENDING)
                        .Include(v => v.Owner)
                        .Include(a => a.Theme)
                       .ToListAsync();
    }

    /// <summary>
    /// Selects pending articles whose seven-day mark falls within the next 24 hours (UTC).
    /// Rearranged, the two filters mean creation lies strictly between 7 and 6 days ago. An article
    /// created 6.5 days ago has its mark 12 hours ahead, so it is included.
    /// </summary>
    public async Task<IEnumerable<Article>> GetAllArticleWhichVotingDelayToRemind()
    {
        return await db.Set<Article>()
                       .AsNoTracking()
                       .Where(c => c.Status == Status.PENDING)
                       .Where(c => c.CreatedAt.AddDays(7) < DateTime.UtcNow.AddDays(+1))
                       .Where(c => c.CreatedAt.AddDays(7) > DateTime.UtcNow)
                       .Include(v => v.Owner)
                       .Include(a => a.Theme)
                       .ToListAsync();
    }
}
