/*
 * Stores browser uploads under a dated folder inside filesFolder, records each one as a
 * FilePathListing row and attaches image thumbnails, and also deletes, looks up and backfills
 * those records. An upload is first written to disk, then saved to the database, and thumbnails
 * come last, so a thumbnail failure leaves a saved record with no thumbnail paths.
 * BackfillThumbnailsAsync later picks up such records. Thumbnail paths are stored relative to
 * filesFolder, and DeleteFileAsync and BackfillThumbnailsAsync rebuild full paths by combining
 * filesFolder with the stored values.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using AlneRa.Blazor.Config;

namespace AlneRa.DataAccess.FileAccessManager
{
    public partial class FileAccessManager : IFileAccessManager
    {
        public async Task<FilePathListing> UploadFileAsync(IBrowserFile browserFile)
        {
            var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(browserFile.Name);
            // Splitting on the invalid characters and joining the pieces removes them, so a name
            // made only of such characters becomes empty.
            var sanitizedFileName = string.Concat(fileNameWithoutExtension.Split(Path.GetInvalidFileNameChars()));
            var fileExtension = Path.GetExtension(browserFile.Name);

            // An empty or blank name, as above or from an upload named only ".png", is replaced by
            // a GUID so the file still gets a usable name.
            if (string.IsNullOrWhiteSpace(sanitizedFileName))
            {
                sanitizedFileName = Guid.NewGuid().ToString();
            }

            // Eight hex characters, taken from the first four bytes of a new GUID, keep two
            // uploads of the same name on the same day from overwriting each other.
            var randomSuffix = Convert.ToHexString(Guid.NewGuid().ToByteArray())[..8];
            // The result is uploads/year/month/day/name-suffix.ext; the numbers are not
            // zero-padded, so month 5 gives "5".
            var fileRelativePath = string.Join(Path.DirectorySeparatorChar, "uploads", DateTime.UtcNow.Year, DateTime.UtcNow.Month, DateTime.UtcNow.Day, $"{sanitizedFileName}-{randomSuffix}{fileExtension}");

            var filePath = Path.Combine(filesFolder.Value, fileRelativePath);

            // Creates the dated folder on the first upload of the day and does nothing if it
            // already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            await using var writeStream = File.Create(filePath);
            // Reading beyond the configured FileSize limit throws, so an oversized upload fails
            // here; the partial file is deleted, as it has no database record.
            try
            {
                await using var readStream = browserFile.OpenReadStream(FileSize.Value);
                await readStream.CopyToAsync(writeStream);
            }
            catch
            {
                // The write stream is closed before deleting, because the open handle could
                // otherwise block File.Delete.
                await writeStream.DisposeAsync();
                File.Delete(filePath);
                throw;
            }

            var filePathListing = FilePathListing.CreateFromPath(filePath);
            // Clears any Id so Add inserts the record as a new row.
            filePathListing.Id = null;
            var result = archivalDbContext.FilePathListings.Add(filePathListing);
            // Saved before thumbnails are attempted, so the upload is recorded even if
            // thumbnailing fails.
            await archivalDbContext.SaveChangesAsync();

            // Generate thumbnails (don't fail upload if this fails)
            try
            {
                if (imageThumbnailer.IsSupportedImage(filePath))
                {
                    var thumbnails = await imageThumbnailer.GenerateThumbnailsAsync(filePath);

                    // Convert full paths to relative paths for storage
                    var filesFolderPath = filesFolder.Value;
                    // Paths are made relative to filesFolder, matching how DeleteFileAsync
                    // combines them with filesFolder again.
                    result.Entity.SmallThumbnailPath = Path.GetRelativePath(filesFolderPath, thumbnails.SmallThumbnailPath);
                    result.Entity.LargeThumbnailPath = Path.GetRelativePath(filesFolderPath, thumbnails.LargeThumbnailPath);

                    await archivalDbContext.SaveChangesAsync();

                    logger.LogInformation("Generated thumbnails for {FilePath}: Small={SmallPath}, Large={LargePath}",
                        filePath, thumbnails.SmallThumbnailPath, thumbnails.LargeThumbnailPath);
                }
            }
            catch (Exception ex)
            {
                // Log error but don't fail the upload
                logger.LogError(ex, "Failed to generate thumbnails for {FilePath}", filePath);
            }

            return result.Entity.ToPublicModel();
        }

        /// <summary>
        /// Returns false only when no record has the id; file-system errors are logged and the
        /// record is still removed.
        /// </summary>
        public async Task<bool> DeleteFileAsync(int id)
        {
            var file = await archivalDbContext.FilePathListings.FirstOrDefaultAsync(i => i.Id == id);
            if (file is null)
            {
                return false;
            }

            // Delete the file and its thumbnails if they exist
            try
            {
                // A missing file or thumbnail is skipped rather than treated as an error, so a
                // record whose files are already gone can still be deleted.
                var fullPath = Path.Combine(filesFolder.Value, file.Path);
                if (File.Exists(fullPath))
                {
                    File.Delete(fullPath);
                    logger.LogInformation("Deleted file: {Path}", fullPath);
                }

                if (!string.IsNullOrEmpty(file.SmallThumbnailPath))
                {
                    var fullSmallThumbnailPath = Path.Combine(filesFolder.Value, file.SmallThumbnailPath);
                    if (File.Exists(fullSmallThumbnailPath))
                    {
                        File.Delete(fullSmallThumbnailPath);
                        logger.LogInformation("Deleted small thumbnail: {Path}", fullSmallThumbnailPath);
                    }
                }

                if (!string.IsNullOrEmpty(file.LargeThumbnailPath))
                {
                    var fullLargeThumbnailPath = Path.Combine(filesFolder.Value, file.LargeThumbnailPath);
                    if (File.Exists(fullLargeThumbnailPath))
                    {
                        File.Delete(fullLargeThumbnailPath);
                        logger.LogInformation("Deleted large thumbnail: {Path}", fullLargeThumbnailPath);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Failed to delete files for file {FileId}", id);
            }

            archivalDbContext.Remove(file);
            await archivalDbContext.SaveChangesAsync();
            return true;
        }

        public async Task<FilePathListing?> GetFile(int id)
        {
            var file = await archivalDbContext.FilePathListings.FirstOrDefaultAsync(f => f.Id == id);
            return file?.ToPublicModel();
        }

        /// <summary>
        /// Selects every record with both thumbnail paths null, including non-images, which are
        /// skipped on every run. Returns how many records gained thumbnails and how many threw.
        /// </summary>
        public async Task<(int processed, int errors)> BackfillThumbnailsAsync()
        {
            var imagesWithoutThumbnails = await archivalDbContext.FilePathListings
                .Where(f => f.SmallThumbnailPath == null && f.LargeThumbnailPath == null)
                .ToListAsync();

            var processed = 0;
            var errors = 0;

            foreach (var fileRecord in imagesWithoutThumbnails)
            {
                try
                {
                    var fullPath = Path.Combine(filesFolder.Value, fileRecord.Path);

                    if (!File.Exists(fullPath) || !imageThumbnailer.IsSupportedImage(fullPath))
                    {
                        // Records skipped here add to neither count.
                        continue;
                    }

                    var thumbnails = await imageThumbnailer.GenerateThumbnailsAsync(fullPath);

                    var filesFolderPath = filesFolder.Value;
                    fileRecord.SmallThumbnailPath = Path.GetRelativePath(filesFolderPath, thumbnails.SmallThumbnailPath);
                    fileRecord.LargeThumbnailPath = Path.GetRelativePath(filesFolderPath, thumbnails.LargeThumbnailPath);

                    // Only records that reach this line are marked changed; one that throws
                    // earlier stays unchanged and adds to errors.
                    archivalDbContext.Update(fileRecord);
                    processed++;

                    // Save in batches of 50
                    if (processed % 50 == 0)
                    {
                        // For example, 120 processed records are saved at 50 and 100, and the last
                        // 20 are saved after the loop.
                        await archivalDbContext.SaveChangesAsync();
                    }
                }
                catch (Exception)
                {
                    errors++;
                }
            }

            // Save remaining changes
            if (processed % 50 != 0)
            {
                await archivalDbContext.SaveChangesAsync();
            }

            return (processed, errors);
        }
    }
}
