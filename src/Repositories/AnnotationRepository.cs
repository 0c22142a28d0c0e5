using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public class AnnotationRepository : RepositoryBase<Annotation>
{
    public async Task<PaginationResult<Annotation>> GetAllAsync(long ArticleId, ListAnnotationRequest request)
    {
        var query = db.Set<Annotation>()
            .Include(a => a.Items)
            .AsSplitQuery()
            .Where(a => a.Article.Id == ArticleId)
            .AsNoTracking();

        int itemsCount = await query.CountAsync();

        query = query
            .GetOrderBy(request.OrderBy, request.Descending)
            .ApplyPaging(request.Page, request.ItemsByPage);

        var dbAnnotations = await query.ToListAsync();

        return new PaginationResult<Annotation>
        {
            Items = dbAnnotations,
            HasNextPage = itemsCount > ((request.Page + 1) * request.ItemsByPage),
            TotalCount = itemsCount
        };
    }

    public async Task<List<string>> GetHighlightedId(IEnumerable<string> ids)
    {
        var idsList = ids.Select(i => i.Split("-")[..4]).ToList();
        var something = idsList.Select(ia => string.Join("-", ia)).ToList();

        var dbId = await db.Set<Annotation>()
                .AsSplitQuery()
                .AsNoTracking()
                .Where(an => something.Contains(an.Ids))
                .Select(a => a.Id.ToString())
                .ToListAsync();

        return dbId;
    }

    public async Task<Annotation> GetById(long id)
    {
        var dbAnnotations = await db.Set<Annotation>()
            .AsNoTracking()
            .Include(v => v.Items)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();
                return dbAnnotations!;
    }

    public async Task<Annotation> GetBySlug(long articleId, string slug)
    {
        var dbAnnotations = await db.Set<Annotation>()
            .AsNoTracking()
            .Include(v => v.Items)
            .Where(a => a.Slug == slug && a.Article.Id == articleId)
            .FirstOrDefaultAsync();


        return dbAnnotations!;
    }

    public async Task<Annotation> GetByText(long articleId, string text)
    {
        var dbAnnotations = await db.Set<Annotation>()
            .AsNoTracking()
            .Include(v => v.Items)
            .Where(a => a.Text == text && a.Article.Id == articleId)
            .FirstOrDefaultAsync();

        return dbAnnotations!;
    }
}
