/*
 * Creates two smaller copies of an image file next to the original, one at most 200 pixels and one
 * at most 800 pixels on its longer side, and returns both paths. Support is decided by the file
 * extension alone. The image is loaded once, and each size is cloned from it, so the original file
 * is never changed.
 */
using Microsoft.Extensions.Logging;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Processing;

namespace AlneRa.DataAccess.FileAccessManager;

/// <summary>
/// Full paths of the two generated files, in the same folder as the original.
/// </summary>
public record ThumbnailResult(string SmallThumbnailPath, string LargeThumbnailPath);

public interface IImageThumbnailer
{
    Task<ThumbnailResult> GenerateThumbnailsAsync(string originalFilePath);
    bool IsSupportedImage(string filePath);
}

public class ImageThumbnailer : IImageThumbnailer
{
    public bool IsSupportedImage(string filePath)
    {
        var extension = Path.GetExtension(filePath).ToLowerInvariant();
        // Case-insensitive, so "PHOTO.JPG" is accepted; the file contents are not checked.
        return extension is ".jpg" or ".jpeg" or ".png" or ".bmp" or ".gif" or ".webp";
    }

    public async Task<ThumbnailResult> GenerateThumbnailsAsync(string originalFilePath)
    {
        if (!File.Exists(originalFilePath))
            throw new FileNotFoundException($"Original image file not found: {originalFilePath}");

        var directory = Path.GetDirectoryName(originalFilePath)!;
        var filenameWithoutExtension = Path.GetFileNameWithoutExtension(originalFilePath);
        var extension = Path.GetExtension(originalFilePath);

        // For "cat-1A2B3C4D.png" this gives "cat-1A2B3C4D-thumb200.png" and
        // "cat-1A2B3C4D-medium800.png"; existing files with those names are overwritten.
        var smallThumbnailPath = Path.Combine(directory, $"{filenameWithoutExtension}-thumb200{extension}");
        var largeThumbnailPath = Path.Combine(directory, $"{filenameWithoutExtension}-medium800{extension}");

        // Run the image processing on a background thread
        await Task.Run(async () =>
        {
            // Both thumbnails are cloned from this one loaded image before it is disposed.
            using var image = await Image.LoadAsync(originalFilePath);

            // Generate small thumbnail (200px max dimension)
            await SaveThumbnailAsync(image, smallThumbnailPath, 200);

            // Generate large/medium thumbnail (800px max dimension)
            await SaveThumbnailAsync(image, largeThumbnailPath, 800);
        });

        return new ThumbnailResult(smallThumbnailPath, largeThumbnailPath);
    }

    private async Task SaveThumbnailAsync(Image image, string outputPath, int maxSize)
    {
        // Clone leaves the loaded image unchanged, so the second, larger thumbnail is still made
        // from full resolution.
        using var thumbnail = image.Clone(ctx => ctx.Resize(new ResizeOptions
        {
            Size = CalculateOptimalSize(image.Width, image.Height, maxSize),
            Mode = ResizeMode.Max, // Preserve aspect ratio
            Sampler = KnownResamplers.Lanczos3 // High quality resampling
        }));

        // The preview keeps the original's format, chosen from its extension; JPEG with quality
        // settings
        if (Path.GetExtension(outputPath).ToLowerInvariant() is not (".jpg" or ".jpeg"))
        {
            await thumbnail.SaveAsync(outputPath);
            return;
        }

        await thumbnail.SaveAsync(outputPath, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder
        {
            Quality = 85 // Good balance of quality and file size
        });
    }

    /// <summary>
    /// Images that fit within maxSize keep their size. Otherwise the longer side becomes maxSize
    /// and the other side is scaled and truncated: 3000x2000 with 800 gives 800x533, and 1000x4000
    /// with 200 gives 50x200.
    /// </summary>
    private static Size CalculateOptimalSize(int originalWidth, int originalHeight, int maxSize)
    {
        if (originalWidth <= maxSize && originalHeight <= maxSize)
        {
            return new Size(originalWidth, originalHeight); // Don't upscale small images
        }

        var aspectRatio = (double)originalWidth / originalHeight;

        int newWidth, newHeight;

        // Reaching here means at least one side exceeds maxSize, so for a landscape image the
        // width does and Math.Min yields maxSize.
        if (originalWidth > originalHeight)
        {
            // Landscape orientation
            newWidth = Math.Min(maxSize, originalWidth);
            newHeight = (int)(newWidth / aspectRatio);
        }
        else
        {
            // Portrait or square orientation
            newHeight = Math.Min(maxSize, originalHeight);
            newWidth = (int)(newHeight * aspectRatio);
        }

        return new Size(newWidth, newHeight);
    }
}
