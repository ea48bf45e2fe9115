/*
 * Keeps each uploaded file as a pair: a file on disk and a FilePathListing database row, created,
 * read and removed together. An upload is copied under a random name into the configured upload
 * folder, gets thumbnails from the injected thumbnailer when its extension is a supported image,
 * and is then recorded. Deletion removes the row first and the disk files after it. Each method
 * opens its own short-lived context from the factory, so no database state is kept between calls.
 * A backfill pass fills in thumbnail paths for existing rows that lack them.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using AlneRa.Blazor.CustomComponents;
using Microsoft.Extensions.Logging;

namespace AlneRa.DataAccess.FileAccessManager;

public class FileAccessManager : IFileAccessManager
{
    private IDbContextFactory<ApplicationDbContext> _contextFactory { get; set; }
    private IOptions<FileUploadOptions> _fileUploadOptions { get; set; }
    private ILogger<FileAccessManager> _logger { get; set; }
    private readonly IImageThumbnailer _thumbnailer;

    public FileAccessManager(IDbContextFactory<ApplicationDbContext> contextFactory, IOptions<FileUploadOptions> fileOptions, ILogger<FileAccessManager> logger, IImageThumbnailer thumbnailer)
    {
        _contextFactory = contextFactory;
        _fileUploadOptions = fileOptions;
        _logger = logger;
        _thumbnailer = thumbnailer;
    }
    /// <summary>
    /// Returns false when no row has this id. Otherwise it deletes the row, then the main file and
    /// any thumbnail files, and returns true. The row is already gone from the database when a disk
    /// IOException is rethrown.
    /// </summary>
    public async Task<bool> DeleteFileAsync(int id)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();

        // SingleOrDefaultAsync throws if more than one row matches, and returns null when none
        // does.
        var existingListing = await context.ArtifactFilePaths.Where((listing) => listing.Id == id).SingleOrDefaultAsync();
        if (existingListing is null)
        {
            return false;
        }

        var filename = existingListing.Path;
        var smallThumb = existingListing.SmallThumbnailPath;
        var largeThumb = existingListing.LargeThumbnailPath;

        // ExecuteDeleteAsync runs straight against the database without SaveChangesAsync and
        // leaves the entity loaded above untouched, so the paths read from it stay usable.
        await context.ArtifactFilePaths.Where(listing => listing.Id == id).ExecuteDeleteAsync();

        try
        {
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
            // Thumbnail paths are empty or null when no thumbnails were made, for example for
            // non-images or after a failed generation.
            if (!string.IsNullOrEmpty(smallThumb) && File.Exists(smallThumb))
            {
                File.Delete(smallThumb);
            }
            if (!string.IsNullOrEmpty(largeThumb) && File.Exists(largeThumb))
            {
                File.Delete(largeThumb);
            }
        }
        catch (IOException e)
        {
            throw new IOException("Could not delete file(s) from the disk!", e);
        }

        return true;
    }


    /// <summary>
    /// Reads at most MaxUploadSizeBytes from the browser, since OpenReadStream throws for a larger
    /// file. For example, "photo.JPG" is stored as "&lt;guid&gt;.JPG" in the upload folder, while
    /// OriginalName keeps "photo.JPG". A thumbnail failure is only logged, and the listing is still
    /// saved.
    /// </summary>
    public async Task<FilePathListing> UploadFileAsync(IBrowserFile browserFile)
    {
        // Store the upload under a random file name that keeps the original extension
        var diskFileName = $"{Guid.NewGuid()}{Path.GetExtension(browserFile.Name)}";

        var destinationPath = Path.Combine(_fileUploadOptions.Value.UploadFolderPath, diskFileName);

        // The outer finally disposes this stream on every exit from the try, including failures.
        var browserUploadStream = browserFile.OpenReadStream(_fileUploadOptions.Value.MaxUploadSizeBytes);

        try
        {
            try
            {
                // Scoping the file stream to this inner block closes it before the thumbnailer
                // reads the same file. FileMode.Create would overwrite an existing file, but the
                // GUID name makes a clash unlikely.
                await using FileStream outFileStream = new(destinationPath, FileMode.Create);
                await browserUploadStream.CopyToAsync(outFileStream);
            }
            catch (IOException e)
            {
                // A copy that failed midway leaves a partial file with no listing, so it goes.
                if (File.Exists(destinationPath))
                {
                    File.Delete(destinationPath);
                }
                throw new IOException("Failed to open file stream to write file to disk", e);
            }

            var newFile = new FilePathListing
            {
                Path = destinationPath,
                OriginalName = Path.GetFileName(browserFile.Name)
            };

            // The check goes by extension only, so a ".png" name qualifies whatever the bytes are.
            if (_thumbnailer.IsSupportedImage(destinationPath))
            {
                try
                {
                    var result = await _thumbnailer.GenerateThumbnailsAsync(destinationPath);
                    newFile.SmallThumbnailPath = result.SmallThumbnailPath;
                    newFile.LargeThumbnailPath = result.LargeThumbnailPath;
                }
                catch (Exception ex)
                {
                    // On failure the listing keeps its thumbnail paths unset and is saved anyway,
                    // which leaves it a candidate for BackfillThumbnailsAsync.
                    _logger.LogError(ex, "Failed to generate thumbnails for {Path}", destinationPath);
                }
            }

            await using var context = await _contextFactory.CreateDbContextAsync();
            context.ArtifactFilePaths.Add(newFile);
            await context.SaveChangesAsync();

            return newFile;
        }
        finally
        {
            await browserUploadStream.DisposeAsync();
        }
    }

    /// <summary>
    /// Returns null when no row has the id. Unlike deletion, it takes the first match rather than
    /// requiring exactly one.
    /// </summary>
    public async Task<FilePathListing?> GetFile(int id)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();
        return await context.ArtifactFilePaths.FirstOrDefaultAsync(a => a.Id == id);

    }

    /// <summary>
    /// Generates thumbnails for all existing file paths that are missing them in the database.
    /// Useful for backfilling thumbnails for older uploads.
    /// </summary>
    /// <returns>A tuple containing the number of files processed and the number of files that failed.</returns>
    public async Task<(int Processed, int Failed)> BackfillThumbnailsAsync()
    {
        // A single context spans the whole loop, so every listing changed below is tracked and
        // written by one SaveChangesAsync.
        await using var context = await _contextFactory.CreateDbContextAsync();
        
        // Rows missing only one of the two paths are included, and both thumbnails are then
        // regenerated for them.
        var listingsToProcess = await context.ArtifactFilePaths
            .Where(f => string.IsNullOrEmpty(f.SmallThumbnailPath) || string.IsNullOrEmpty(f.LargeThumbnailPath))
            .ToListAsync();

        int processed = 0;
        int failed = 0;

        foreach (var listing in listingsToProcess)
        {
            if (!File.Exists(listing.Path))
            {
                _logger.LogWarning("File not found on disk during backfill: {Path} (ID: {Id})", listing.Path, listing.Id);
                failed++;
                continue;
            }

            // Unsupported files are skipped and counted in neither total. For example, with rows
            // for a missing file, a ".pdf" and a ".png" that succeeds, the result is (1, 1).
            if (_thumbnailer.IsSupportedImage(listing.Path))
            {
                try
                {
                    var result = await _thumbnailer.GenerateThumbnailsAsync(listing.Path);
                    listing.SmallThumbnailPath = result.SmallThumbnailPath;
                    listing.LargeThumbnailPath = result.LargeThumbnailPath;
                    processed++;
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Failed to generate thumbnails during backfill for {Path} (ID: {Id})", listing.Path, listing.Id);
                    failed++;
                }
            }
        }

        // Failed rows were not modified, so nothing needs saving unless at least one listing
        // succeeded.
        if (processed > 0)
        {
            await context.SaveChangesAsync();
        }

        return (processed, failed);
    }
}
