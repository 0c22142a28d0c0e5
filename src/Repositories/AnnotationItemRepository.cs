/*
 * Loads one annotation item by its numeric key, together with its likes, attached documents and
 * signalements, through the context held by the repository base.
 */
using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Com.Brimedor.Entities;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public class AnnotationItemRepository : RepositoryBase<AnnotationItem>
{
    public AnnotationItemRepository(BrimedorContext db) : base(db)
    {
    }

    /// <summary>
    /// The entity comes back tracked, and it is null when no item has this id, even though the
    /// return type is non-nullable.
    /// </summary>
    public async Task<AnnotationItem> GetById(long id)
    {
        var dbAnnotations = await db.Set<AnnotationItem>()
            .Include(a => a.LikeAnnotationItems)
            .Include(a => a.AnnotationItemDocuments)
            .Include(a => a.Signalements)
            .Where(a => a.Id == id)
            .FirstOrDefaultAsync();
        return dbAnnotations!;
    }
}
