using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.CustomComponents
{
    /// <summary>
    /// The required members must be set in any object initializer, while the thumbnail sizes fall
    /// back to 150 and 600.
    /// </summary>
    public class FileUploadOptions
    {
        /// <summary>
        /// Unlike the const key in ApplicationOptions, this is a writable static field, so
        /// reassigning it changes the key everywhere.
        /// </summary>
        public static string Key = "FileUploadOptions";
        public required long MaxUploadSizeBytes { get; set; } //the maximum file size on the server
        public required string UploadFolderPath { get; set; } //the folder on the server where we store the uploaded files
        public required string ThumbnailFolderPath { get; set; } //the folder where we store thumbnail images

        public required int MaxFileCount { get; set; }

        public int SmallThumbnailSize { get; set; } = 150;
        public int LargeThumbnailSize { get; set; } = 600;
    }
}
