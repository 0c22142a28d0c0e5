/*
 * Reads an article's annotations, each with its creator and its items, and every item brings its
 * user, likes, documents and signalements. The paged listing filters by article and optional text
 * and sorts newest first. The single lookups match by numeric key, by annotation identifier, by
 * exact text, or by a slug computed from the text in memory. Most reads use no tracking, so their
 * results are detached snapshots. GetByAnnotationId is the exception and returns a tracked
 * annotation with its items, ready to be changed and saved.
 */
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Domains.Models.Request;
using Com.Brimedor.Entities;
using Com.Brimedor.Infrastructure.Helpers;
using Com.Brimedor.Models.Response;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public class AnnotationRepository : RepositoryBase<Annotation>
{
    public AnnotationRepository(BrimedorContext db) : base(db)
    {
    }

    public async Task<PaginationResult<Annotation>> GetAllAsync(long ArticleId, ListAnnotationRequest request)
    {
        // AsSplitQuery sends separate SQL for each included collection instead of one join, which
        // avoids multiplying rows across four item collections.
        var query = db.Set<Annotation>()
            .Include(a => a.Creator)
            .Include(a => a.AnnotationItems).ThenInclude(i => i.User)
            .Include(a => a.AnnotationItems).ThenInclude(i => i.LikeAnnotationItems)
            .Include(a => a.AnnotationItems).ThenInclude(i => i.AnnotationItemDocuments)
            .Include(a => a.AnnotationItems).ThenInclude(i => i.Signalements)
            .AsSplitQuery()
            .Where(a => a.Article.Id == ArticleId)
            .AsNoTracking();

        // Search is a plain substring match on the annotation text; a null search leaves every
        // annotation of the article in the list.
        if (request.Search != null)
        {
            query = query.Where(a => a.AnnotationText.Contains(request.Search));
        }

        // Newest annotations come first, and paging is applied after this ordering.
        query = query
            .OrderByDescending(a => a.CreatedAt);

        return await query.ToPaginationList(request.Page, request.PageSize);
    }

    /// <summary>
    /// Keeps the first four dash-separated parts of each id, so "a-b-c-d-e" becomes "a-b-c-d". It
    /// then returns, as strings, the numeric keys of annotations whose AnnotationId equals one of
    /// those prefixes. An id with fewer than four parts makes the range slice throw.
    /// </summary>
    public async Task<List<string>> GetHighlightedId(IEnumerable<string> ids)
    {
        var idsList = ids.Select(i => i.Split("-")[..4]).ToList();
        var annotationIds = idsList.Select(ia => string.Join("-", ia)).ToList();

        var dbId = await db.Set<Annotation>()
                .AsSplitQuery()
                .AsNoTracking()
                .Where(an => annotationIds.Contains(an.AnnotationId))
                .Select(a => a.Id.ToString())
                .ToListAsync();

        return dbId;
    }

    public async Task<Annotation> GetById(long id)
    {
        // Identity resolution keeps the query untracked but materializes a user that appears under
        // several items only once; the result is null when the id is absent.
        var dbAnnotations = await db.Set<Annotation>()
            .AsNoTrackingWithIdentityResolution()
            .Include(v => v.Creator)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.User)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.LikeAnnotationItems)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.AnnotationItemDocuments)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.Signalements)
                .Where(a => a.Id == id)
                .FirstOrDefaultAsync();
                return dbAnnotations!;
    }

    public async Task<Annotation> GetByAnnotationId(long articleId, string annotationId)
    {
        // Tracked, with items included, so callers can edit and save; returns null when no
        // annotation of that article has this identifier.
        return await db.Set<Annotation>()
            .Include(v => v.AnnotationItems)
            .Where(a => a.AnnotationId == annotationId && a.Article.Id == articleId)
            .FirstOrDefaultAsync();
    }

    public async Task<Annotation> GetBySlug(long articleId, string slug)
    {
        // The slug can't be computed in SQL, so every annotation of the article is loaded with its
        // full graph first.
        var dbAnnotations = await db.Set<Annotation>()
            .AsNoTracking()
            .Include(v => v.Creator)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.User)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.LikeAnnotationItems)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.AnnotationItemDocuments)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.Signalements)
            .Where(a => a.Article.Id == articleId)
            .ToListAsync();


        // The first annotation whose slugified text equals the slug wins; null if none matches.
        return dbAnnotations.FirstOrDefault(a => a.AnnotationText.Slugify() == slug)!;
    }

    public async Task<Annotation> GetByText(long articleId, string text)
    {
        // Exact equality on the stored text, scoped to one article; null when nothing matches.
        var dbAnnotations = await db.Set<Annotation>()
            .AsNoTracking()
            .Include(v => v.Creator)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.User)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.LikeAnnotationItems)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.AnnotationItemDocuments)
            .Include(v => v.AnnotationItems).ThenInclude(i => i.Signalements)
            .Where(a => a.AnnotationText == text && a.Article.Id == articleId)
            .FirstOrDefaultAsync();

        return dbAnnotations!;
    }
}
