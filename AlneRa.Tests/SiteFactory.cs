using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using AlneRa.DataAccess;

namespace AlneRa.Tests;

/// <summary>
/// Starts the real Program against a database of its own on the local PostgreSQL (the role and
/// server that .ci/run sets up), with its upload and content folders in a temporary folder.
/// </summary>
public class SiteFactory : WebApplicationFactory<Program>
{
    public string Folder { get; } = Directory.CreateTempSubdirectory("alnera-test-").FullName;
    public string Database { get; } = $"alnera_test_{Guid.NewGuid():N}";

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        builder.UseSetting("ConnectionStrings:Postgres", $"Host=localhost;Port=5432;Database={Database};Username=alnera;Password=alnera");
        builder.UseSetting("ApplicationOptions:HomepageContentLocation", Path.Combine(Folder, "content", "home.html"));
        builder.UseSetting("ApplicationOptions:AboutPageContentLocation", Path.Combine(Folder, "content", "about.html"));
        builder.UseSetting("FileUploadOptions:UploadFolderPath", Path.Combine(Folder, "uploads"));
        builder.UseSetting("FileUploadOptions:ThumbnailFolderPath", Path.Combine(Folder, "uploads", "thumbnails"));
    }

    /// <summary>Drops the test's database and folder when the test class is done.</summary>
    public override async ValueTask DisposeAsync()
    {
        await using (var scope = Services.CreateAsyncScope())
        {
            await scope.ServiceProvider.GetRequiredService<ApplicationDbContext>().Database.EnsureDeletedAsync();
        }
        await base.DisposeAsync();
        Directory.Delete(Folder, recursive: true);
    }
}
