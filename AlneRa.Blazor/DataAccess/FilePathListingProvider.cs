using Microsoft.EntityFrameworkCore;

namespace AlneRa.DataAccess;

public interface IFilePathListingProvider
{
    Task CreateFilePathListingAsync(FilePathListing listing);
    Task DeleteFilePathListingAsync(string originalName, string path);
}

public class FilePathListingProvider : IFilePathListingProvider
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public FilePathListingProvider(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    /// <summary>
    /// Stores the listing; its Id is set afterwards.
    /// </summary>
    public async Task CreateFilePathListingAsync(FilePathListing listing)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        context.ArtifactFilePaths.Add(listing);
        await context.SaveChangesAsync();
    }

    /// <summary>
    /// Deletes the listings of the stored file; the file on disk is left to the caller.
    /// </summary>
    public async Task DeleteFilePathListingAsync(string originalName, string path)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        await context.ArtifactFilePaths
            .Where(f => f.OriginalName == originalName && f.Path == path)
            .ExecuteDeleteAsync();
    }
}
