using Com.Brimedor.Entities;

namespace Com.Brimedor.Domains;

/// <summary>
/// Holds the context as db for the repositories, and saves what their callers change.
/// </summary>
public class RepositoryBase<T> where T : class
{
    protected readonly BrimedorContext db;

    public RepositoryBase(BrimedorContext db)
    {
        this.db = db;
    }

    public async Task Create(T entity)
    {
        await db.Set<T>().AddAsync(entity);
        await db.SaveChangesAsync();
    }

    public async Task Update(T entity)
    {
        db.Set<T>().Update(entity);
        await db.SaveChangesAsync();
    }

    public async Task Delete(T entity)
    {
        db.Set<T>().Remove(entity);
        await db.SaveChangesAsync();
    }
}
