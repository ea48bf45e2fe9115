/*
 * Reads and writes archive categories. Each call opens a fresh context from the factory and
 * disposes it when the call ends, so no tracked entities carry over between calls. Every read
 * returns the categories sorted by name.
 */
using Microsoft.EntityFrameworkCore;

namespace AlneRa.DataAccess;

public interface IArchiveCategoryProvider
{
    Task CreateCategoryAsync(ArchiveCategory category);
    Task DeleteCategoryAsync(ArchiveCategory category);
    Task<List<ArchiveCategory>> GetAllArchiveCategories();
    Task<List<ArchiveCategory>> Top(int count);
    Task<List<ArchiveCategory>> Search(string value);
}

public class ArchiveCategoryProvider : IArchiveCategoryProvider
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public ArchiveCategoryProvider(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public async Task CreateCategoryAsync(ArchiveCategory category)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // Add marks the category for insertion, and SaveChangesAsync writes it and sets its
        // generated Id on the passed object.
        context.ArchiveCategories.Add(category);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Throws when groupings still belong to the category.
    /// </summary>
    public async Task DeleteCategoryAsync(ArchiveCategory category)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // Deletes by id directly in the database without loading the row, so the passed object is
        // left as it was. An id that matches no row deletes nothing.
        await context.ArchiveCategories.Where(c => c.Id == category.Id).ExecuteDeleteAsync();
    }

    public async Task<List<ArchiveCategory>> GetAllArchiveCategories()
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        return await context.ArchiveCategories.OrderBy(c => c.Name).ToListAsync();
    }

    /// <summary>
    /// The first categories by name.
    /// </summary>
    public async Task<List<ArchiveCategory>> Top(int count)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // With three categories stored, Take(5) returns all three.
        return await context.ArchiveCategories.OrderBy(c => c.Name).Take(count).ToListAsync();
    }

    /// <summary>
    /// The categories whose name contains the value, ignoring case.
    /// </summary>
    public async Task<List<ArchiveCategory>> Search(string value)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        // Lowering both sides makes the database compare without regard to case. For example,
        // "arch" finds "Archive".
        return await context.ArchiveCategories
            .Where(c => c.Name.ToLower().Contains(value.ToLower()))
            .OrderBy(c => c.Name)
            .ToListAsync();
    }
}
