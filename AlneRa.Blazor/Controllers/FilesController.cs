/*
 * Serves files recorded in the ArtifactFilePaths table over HTTP GET at api/Files/{id}, with
 * /small and /large routes that prefer a thumbnail and fall back to the original file. Each action
 * creates its own database context from the factory, looks the record up by key and checks that
 * the file exists on disk. It then returns a FileStreamResult, which disposes the stream after
 * writing the response. The context is disposed in a finally block on every path, including the
 * 404 returns, while the file stream stays open past that point. GetMimeType supplies the content
 * type from the file's extension.
 */
using System.IO;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using AlneRa.DataAccess;

[ApiController]
[Route("api/[controller]")]
public class FilesController : ControllerBase
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;
    public FilesController(IDbContextFactory<ApplicationDbContext> dbFactory)
    {
        _contextFactory = dbFactory;
    }

    [HttpGet("{id}")]
    public async Task<IActionResult> GetFile(int id)
    {
        // A context made by the factory is owned by the caller, so this action must dispose of it
        // itself.
        var context = await _contextFactory.CreateDbContextAsync();

        try
        {
            // 1. Query the database to get the file's metadata
            var fileRecord = await context.ArtifactFilePaths.FindAsync(id);

            if (fileRecord == null)
            {
                return NotFound(); // Return 404 if file not found
            }

            // 2. Construct the full physical path to the file
            string physicalPath = fileRecord.Path;

            // File.Exists also returns false for a null or empty path or one the process cannot
            // reach, so those cases give a 404 instead of an exception.
            if (!System.IO.File.Exists(physicalPath))
            {
                return NotFound(); // Return 404 if physical file is missing
            }

            // 3. Stream the file
            var fileStream = new FileStream(physicalPath, FileMode.Open, FileAccess.Read);
            return new FileStreamResult(fileStream, GetMimeType(physicalPath));
        }
        finally
        {
            if(context is not null)
                await context.DisposeAsync();
        }
    }

    [HttpGet("{id}/small")]
    public async Task<IActionResult> GetSmallThumbnail(int id)
    {
        var context = await _contextFactory.CreateDbContextAsync();
        try
        {
            var fileRecord = await context.ArtifactFilePaths.FindAsync(id);
            if (fileRecord == null)
            {
                return NotFound();
            }

            // Prefer the thumbnail path; fall back to the original file if missing
            string path = !string.IsNullOrEmpty(fileRecord.SmallThumbnailPath) && System.IO.File.Exists(fileRecord.SmallThumbnailPath)
                ? fileRecord.SmallThumbnailPath
                : fileRecord.Path;

            if (!System.IO.File.Exists(path))
            {
                return NotFound();
            }

            var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            // The type is set by comparing the chosen path with the thumbnail path. A thumbnail is
            // always labelled image/webp whatever its extension, while a fallback original is
            // typed by its extension.
            var mimeType = path == fileRecord.SmallThumbnailPath ? "image/webp" : GetMimeType(path);
            return new FileStreamResult(fileStream, mimeType);
        }
        finally
        {
            if(context is not null)
                await context.DisposeAsync();
        }
    }

    [HttpGet("{id}/large")]
    public async Task<IActionResult> GetLargeThumbnail(int id)
    {
        var context = await _contextFactory.CreateDbContextAsync();
        try
        {
            var fileRecord = await context.ArtifactFilePaths.FindAsync(id);
            if (fileRecord == null)
            {
                return NotFound();
            }

            // Prefer the thumbnail path; fall back to the original file if missing
            string path = !string.IsNullOrEmpty(fileRecord.LargeThumbnailPath) && System.IO.File.Exists(fileRecord.LargeThumbnailPath)
                ? fileRecord.LargeThumbnailPath
                : fileRecord.Path;

            if (!System.IO.File.Exists(path))
            {
                return NotFound();
            }

            var fileStream = new FileStream(path, FileMode.Open, FileAccess.Read);
            var mimeType = path == fileRecord.LargeThumbnailPath ? "image/webp" : GetMimeType(path);
            return new FileStreamResult(fileStream, mimeType);
        }
        finally
        {
            if(context is not null)
                await context.DisposeAsync();
        }
    }

    private static string GetMimeType(string filePath)
    {
        // The extension is lowercased first, so photo.JPG gives image/jpeg, while no extension or
        // an unlisted one gives application/octet-stream.
        return Path.GetExtension(filePath).ToLowerInvariant() switch
        {
            ".jpg" => "image/jpeg",
            ".jpeg" => "image/jpeg",
            ".png" => "image/png",
            ".gif" => "image/gif",
            ".txt" => "text/plain",
            ".pdf" => "application/pdf",
            _ => "application/octet-stream",
        };
    }
}
