using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public class ArticleRepository : RepositoryBase<Article>
{
    public async Task<PaginationResult<Article>> GetAllAsync(UserIdentity user, ListArticleRequest request)
    {
        var query = db.Set<Article>().AsNoTracking()
            .Include(a => a.Items)
            .ThenInclude(ai => ai.Users
            .Where(u => u.Id == user.Id))
            .AsSplitQuery()
            .AsNoTracking();

        if (request.Search != null)
        {
            query = query.Where(a => a.Name!.Contains(request.Search!));
        }
        if (request.Category != null) query = query.Where(a => a.Category == request.Category);

        int itemsCount = await query.CountAsync();

        query = query
            .GetOrderBy(request.OrderBy, request.Descending)
            .ApplyPaging(request.Page, request.ItemsByPage);

        var entities = await query.ToListAsync();

        return new PaginationResult<Article>
        {
            Items = entities,
            HasNextPage = itemsCount > ((request.Page + 1) * request.ItemsByPage),
            TotalCount = itemsCount
        };
    }

    public async Task<Article> GetById(long id)
    {
        var dbArticle = await db.Set<Article>()
            .AsNoTracking()
            .Include(v => v.UserOwner)
            .Include(a => a.TitleTag)
            .Include(a => a.ItemSteps)
            .ThenInclude(ai => ai.Users)
            .Include(a => a.Tags)
            .ThenInclude(t => t.ArticleCategory)
            .Where(a => a.Id == id)
            .SingleOrDefaultAsync();

        return dbArticle!;
    }

    public async Task<Article> GetArticleVote(long id)
    {
        var dbArticle = await db.Set<Article>()
            .AsNoTracking()
            .Include(v => v.UserOwner)
            .Include(a => a.TitleTag)
            .Include(a => a.ItemSteps)
            .ThenInclude(ai => ai.Vote).ThenInclude(vo => vo!.VoteOptions)
            .Include(a => a.Tags)
            .ThenInclude(t => t.ArticleCategory)
            .Where(a => a.Id == id)
            .SingleOrDefaultAsync();

        return dbArticle!;
    }

    public async Task<IEnumerable<Article>> ArticlesCreesIlYa7JoursOuPlus()
    {

        var yesterday = DateTime.Now.AddDays(-7);

        return await db.Set<Article>()
                       .AsNoTracking()
                       .Where(c => c.CreatedAt.Date == yesterday.Date)
                       .Where(c => c.Published)
                        .Include(v => v.UserOwner)
                        .Include(a => a.TitleTag)
                        .Include(a => a.ItemSteps)
                        .Include(a => a.Tags)
                        .ThenInclude(t => t.ArticleCategory)
                       .ToListAsync();
    }

    public async Task<IEnumerable<Article>> GetAllArticleWhichVotingDelayToRemind()
    {
        return await db.Set<Article>()
                       .AsNoTracking()
                       .Where(c => c.Campaign == GetCampaign())
                       .Where(c => c.Published)
                       .Where(c => c.DateExpired < DateTime.UtcNow.AddDays(+1))
                       .Where(c => c.DateExpired > DateTime.UtcNow)
                       .Include(v => v.UserOwner!.Where(u => u.VotingDelayToRemind))
                       .Include(a => a.TitleTag)
                       .Include(a => a.ItemSteps)
                       .Include(a => a.Tags)
                       .ThenInclude(t => t.ArticleCategory)
                       .ToListAsync();
    }
}
