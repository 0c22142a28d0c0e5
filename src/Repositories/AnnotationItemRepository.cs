using Com.Brimedor.Domains;
using Com.Brimedor.Domains.Entities;
using Microsoft.EntityFrameworkCore;

namespace Com.Brimedor.Repositories;

public class AnnotationItemRepository : RepositoryBase<AnnotationItem>
{
    public async Task<AnnotationItem> GetById(long id)
    {
        var dbAnnotations = await db.Set<AnnotationItem>()
            .Where(a => a.Id == id)
            .FirstOrDefaultAsync();
        return dbAnnotations!;
    }
}
