/*
 * Serves stored files over HTTP GET by numeric id: originals, small thumbnails and large
 * thumbnails, each from its own folder under FileStore. Each action takes the first file named
 * after the id with any extension. It builds a MIME type from FileMetadataService's category and
 * type for that extension and streams the file. If no file matches, it returns 404.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using AlneRa.DataAccess;
using AlneRa.DataAccess.DatabaseServices;

namespace AlneRa.Blazor.Controllers;

[Route("api/[controller]")]
[ApiController]
public class FilesController : ControllerBase
{
    [HttpGet("{id}")]
    public async Task<IActionResult> GetFile(int id)
    {
        // The pattern "{id}.*" matches, for id 42, files such as 42.jpg or 42.png; if several
        // match, whichever GetFiles returns first is served. The relative folder resolves against
        // the process working directory.
        var filePath = Directory.GetFiles("FileStore/Originals", $"{id}.*").FirstOrDefault();
        if (filePath is not null)
        {
            var fileStream = System.IO.File.OpenRead(filePath);
            var mimetype =
                $"{FileMetadataService.GetCategoryFromExtension(Path.GetExtension(filePath))}/{FileMetadataService.GetTypeFromExtension(Path.GetExtension(filePath))}";

            // Range processing lets clients fetch byte ranges, for example to seek in media; the
            // result takes over the opened stream and disposes it after the response.
            return File(fileStream, mimetype, enableRangeProcessing: true);
        }

        return NotFound();
    }
   
    [HttpGet("{id}/small")]
    public async Task<IActionResult> GetSmallThumbnail(int id)
    {
        var filePath = Directory.GetFiles("FileStore/Small_Thumb", $"{id}.*").FirstOrDefault();
        if (filePath is not null)
        {
            var fileStream = System.IO.File.OpenRead(filePath);
            var mimetype =
                $"{FileMetadataService.GetCategoryFromExtension(Path.GetExtension(filePath))}/{FileMetadataService.GetTypeFromExtension(Path.GetExtension(filePath))}";

            return File(fileStream, mimetype, enableRangeProcessing: true);
        }

        return NotFound();
    }

    [HttpGet("{id}/large")]
    public async Task<IActionResult> GetLargeThumbnail(int id)
    {
        var filePath = Directory.GetFiles("FileStore/Large_Thumb", $"{id}.*").FirstOrDefault();
        if (filePath is not null)
        {
            var fileStream = System.IO.File.OpenRead(filePath);
            var mimetype =
                $"{FileMetadataService.GetCategoryFromExtension(Path.GetExtension(filePath))}/{FileMetadataService.GetTypeFromExtension(Path.GetExtension(filePath))}";

            return File(fileStream, mimetype, enableRangeProcessing: true);
        }

        return NotFound();
    }
}
