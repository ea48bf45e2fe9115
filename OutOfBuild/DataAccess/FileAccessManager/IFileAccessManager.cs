/*
 * Contract for uploading, deleting, fetching and backfilling thumbnails for stored file records.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace AlneRa.DataAccess.FileAccessManager;

public interface IFileAccessManager
{
    Task<FilePathListing> UploadFileAsync(IBrowserFile browserFile);
    Task<bool> DeleteFileAsync(int id);
    Task<FilePathListing?> GetFile(int id);
    Task<(int processed, int errors)> BackfillThumbnailsAsync();
}
