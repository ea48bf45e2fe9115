/*
 * Holds upload limits, folder paths and thumbnail sizes; object initializers must set all four
 * required members.
 */
namespace AlneRa.Blazor.CustomComponents;

public class FileUploadOptions
{
    public static string Key = "converterOptions";
    public required long MaxUploadSizeBytes { get; set; }
    public required string UploadFolderPath { get; set; }
    public required string ThumbnailFolderPath { get; set; }
    public required int MaxFileCount { get; set; }
    /// <summary>
    /// Thumbnail sizes are optional and stay zero when omitted.
    /// </summary>
    public int SmallThumbnailSize { get; set; }
    public int LargeThumbnailSize { get; set; }
}
