using Microsoft.AspNetCore.Components.Forms;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;

namespace AlneRa.Tests;

/// <summary>Files the tests upload.</summary>
internal static class TestFiles
{
    /// <summary>A small PNG, large enough for the thumbnailer.</summary>
    public static byte[] Png()
    {
        using var image = new Image<Rgba32>(60, 40, new Rgba32(40, 90, 160));
        using var stream = new MemoryStream();
        image.SaveAsPng(stream);
        return stream.ToArray();
    }

    /// <summary>An upload as the browser hands it over.</summary>
    public sealed class BrowserFile(string name, byte[] content) : IBrowserFile
    {
        public string Name => name;
        public DateTimeOffset LastModified => DateTimeOffset.UtcNow;
        public long Size => content.Length;
        public string ContentType => "application/octet-stream";
        public Stream OpenReadStream(long maxAllowedSize = 512000, CancellationToken cancellationToken = default) => new MemoryStream(content);
    }
}
