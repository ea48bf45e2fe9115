/*
 * Contract for storing, fetching and deleting uploaded files and for backfilling their thumbnails.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace AlneRa.DataAccess.FileAccessManager;

public interface IFileAccessManager
{
    Task<FilePathListing> UploadFileAsync(IBrowserFile browserFile);
    Task<bool> DeleteFileAsync(int id);
    Task<FilePathListing?> GetFile(int id);
    Task<(int Processed, int Failed)> BackfillThumbnailsAsync();
}
