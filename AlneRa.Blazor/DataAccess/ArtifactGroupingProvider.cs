using Microsoft.EntityFrameworkCore;

namespace AlneRa.DataAccess;

public interface IArtifactGroupingProvider
{
    Task<List<ArtifactGrouping>> GetGroupingsPaged(int startPage, int pageSize);
    Task<ArtifactGrouping?> GetGroupingAsync(int id);
    Task<int> GetTotalCount();
    Task DeleteGroupingAsync(int id);
}

public class ArtifactGroupingProvider : IArtifactGroupingProvider
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public ArtifactGroupingProvider(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// One-based page of groupings ordered by id, with their categories.
    /// </summary>
    public async Task<List<ArtifactGrouping>> GetGroupingsPaged(int startPage, int pageSize)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        return await context.ArtifactGroupings
            .Include(g => g.Category)
            .OrderBy(g => g.Id)
            .Skip((startPage - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();
    }

    /// <summary>
    /// The grouping with everything the edit form and the displays read; entries, files and
    /// identifier fields in the order they were stored. Null when no grouping has the id.
    /// </summary>
    public async Task<ArtifactGrouping?> GetGroupingAsync(int id)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        return await context.ArtifactGroupings
            .Include(g => g.Category)
            .Include(g => g.Type)
            .Include(g => g.IdentifierFields.OrderBy(f => f.Id))
            .Include(g => g.ChildArtifactEntries.OrderBy(e => e.Id)).ThenInclude(e => e.Files.OrderBy(f => f.Id))
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Tags)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.ListedNames)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Defects)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.RelatedArtifacts)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Type)
            .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.StorageLocation)
            .AsSplitQuery()
            .FirstOrDefaultAsync(g => g.Id == id);
    }

    public async Task<int> GetTotalCount()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        return await context.ArtifactGroupings.CountAsync();
    }

    /// <summary>
    /// Deletes the grouping; the database deletes its entries, identifier fields and view count
    /// with it. The entries' files stay stored.
    /// </summary>
    public async Task DeleteGroupingAsync(int id)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        await context.ArtifactGroupings.Where(g => g.Id == id).ExecuteDeleteAsync();
    }
}
