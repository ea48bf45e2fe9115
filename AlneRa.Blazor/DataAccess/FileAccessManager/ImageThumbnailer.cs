/*
 * Makes two WebP thumbnails for an image file on disk, deciding by file extension whether a file
 * counts as an image. GenerateThumbnailsAsync loads the image once and hands a separate clone to
 * CreateThumbnailAsync for each size. Each clone is scaled so its longer side equals the
 * configured size, then saved. Outputs go to the configured thumbnail folder, named after the
 * original file plus "_small" or "_large".
 */
using Microsoft.Extensions.Options;
using Microsoft.Extensions.Logging;
using AlneRa.Blazor.CustomComponents;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Webp;
using SixLabors.ImageSharp.Processing;

namespace AlneRa.DataAccess.FileAccessManager;

public record ThumbnailResult(string SmallThumbnailPath, string LargeThumbnailPath);

public interface IImageThumbnailer
{
    Task<ThumbnailResult> GenerateThumbnailsAsync(string originalFilePath);
    bool IsSupportedImage(string filePath);
}

public class ImageThumbnailer : IImageThumbnailer
{
    private readonly IOptions<FileUploadOptions> _fileUploadOptions;
    private readonly ILogger<ImageThumbnailer> _logger;

    public ImageThumbnailer(IOptions<FileUploadOptions> fileUploadOptions, ILogger<ImageThumbnailer> logger)
    {
        _fileUploadOptions = fileUploadOptions;
        _logger = logger;
    }

    /// <summary>
    /// Throws FileNotFoundException for a missing file and returns two empty paths for an
    /// unsupported extension. Otherwise it creates the thumbnail folder if needed and returns both
    /// written paths.
    /// </summary>
    public async Task<ThumbnailResult> GenerateThumbnailsAsync(string originalFilePath)
    {
        if (!File.Exists(originalFilePath))
        {
            _logger.LogError("Original file not found: {Path}", originalFilePath);
            throw new FileNotFoundException("Original file not found", originalFilePath);
        }

        if (!IsSupportedImage(originalFilePath))
        {
            _logger.LogWarning("File is not a supported image format: {Path}", originalFilePath);
            return new ThumbnailResult(string.Empty, string.Empty);
        }

        var fileNameWithoutExtension = Path.GetFileNameWithoutExtension(originalFilePath);
        var thumbnailFolder = _fileUploadOptions.Value.ThumbnailFolderPath;

        if (!Directory.Exists(thumbnailFolder))
        {
            Directory.CreateDirectory(thumbnailFolder);
        }

        // For example, ".../abc.png" yields "abc_small.webp" and "abc_large.webp" in the thumbnail
        // folder.
        var smallPath = Path.Combine(thumbnailFolder, $"{fileNameWithoutExtension}_small.webp");
        var largePath = Path.Combine(thumbnailFolder, $"{fileNameWithoutExtension}_large.webp");

        using (var image = await Image.LoadAsync(originalFilePath))
        {
            // Each resize gets its own clone, which CreateThumbnailAsync mutates and disposes, so
            // the two run concurrently without touching the shared original. The original is
            // disposed only after both finish.
            await Task.WhenAll(
                CreateThumbnailAsync(image.Clone(_ => { }), smallPath, _fileUploadOptions.Value.SmallThumbnailSize),
                CreateThumbnailAsync(image.Clone(_ => { }), largePath, _fileUploadOptions.Value.LargeThumbnailSize)
            );
        }

        return new ThumbnailResult(smallPath, largePath);
    }

    private static readonly string[] SupportedExtensions = new[] { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp", ".tiff" };

    public bool IsSupportedImage(string filePath)
    {
        // The extension is lower-cased, so ".JPG" matches. A path with no extension yields an
        // empty string and never matches.
        return SupportedExtensions.Contains(Path.GetExtension(filePath).ToLowerInvariant());
    }

    private async Task CreateThumbnailAsync(Image image, string outputPath, int maxSize)
    {
        // This method takes ownership of the image passed in and disposes it here.
        using (image)
        {
            int width, height;
            // For a 4000x3000 image with maxSize 200, width is 200 and height is (int)(0.75 * 200)
            // = 150. Square images take the else branch and come out at 200x200.
            if (image.Width > image.Height)
            {
                width = maxSize;
                height = (int)((double)image.Height / image.Width * maxSize);
            }
            else
            {
                height = maxSize;
                width = (int)((double)image.Width / image.Height * maxSize);
            }

            image.Mutate(x => x.Resize(new ResizeOptions
            {
                Size = new Size(width, height),
                Mode = ResizeMode.Max
            }));

            await image.SaveAsWebpAsync(outputPath);
        }
    }
}
