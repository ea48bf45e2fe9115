namespace AlneRa.DataAccess;

/// <summary>
/// A stored upload: where it lies on disk, the name it was uploaded under and its thumbnails.
/// </summary>
public class FilePathListing
{
    public int Id { get; set; }

    public string Path { get; set; } = string.Empty;

    public string OriginalName { get; set; } = string.Empty;

    /// <summary>
    /// Null for files that are not images or whose thumbnails could not be made.
    /// </summary>
    public string? SmallThumbnailPath { get; set; }

    public string? LargeThumbnailPath { get; set; }
}
