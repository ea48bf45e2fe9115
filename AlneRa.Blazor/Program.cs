/*
 * Builds and runs the interactive server Blazor site. It first registers the UI libraries and the
 * options, whose folder paths are resolved against the content root. It then registers a scoped
 * context factory beside the Identity context, Identity cookies with roles, and the app's scoped
 * services. Before any request is served, one startup scope creates the database, adds the Admin
 * and Writer roles and, while no user exists, a first admin taken from the settings, and then
 * makes the upload, thumbnail and page-content folders. Last come the middleware, the controllers,
 * the Razor components and the extra Identity endpoints.
 */
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.ArchiveSearch;
using AlneRa.Blazor.Blog;
using AlneRa.Blazor.Components;
using AlneRa.Blazor.Components.Account;
using AlneRa.Blazor.Components.Layout;
using AlneRa.Blazor.Config;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;
using AlneRa.DataAccess.FileAccessManager;
using Confi;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using MudBlazor.Services;
using Persic;
using Radzen;

var builder = WebApplication.CreateBuilder(args);
// Serves the packages' static files (_content/...) from the build output in every environment.
builder.WebHost.UseStaticWebAssets();

builder.Services.AddRazorComponents()
    .AddInteractiveServerComponents();
builder.Services.AddControllers();
builder.Services.AddMudServices();
builder.Services.AddRadzenComponents();
builder.Services.AddMemoryCache();

// Settings; relative folders and files are taken from the content root.
builder.Services.Configure<ApplicationOptions>(builder.Configuration.GetSection(ApplicationOptions.Key));
builder.Services.Configure<FileUploadOptions>(builder.Configuration.GetSection(FileUploadOptions.Key));
var contentRoot = builder.Environment.ContentRootPath;
// PostConfigure runs after every Configure, so these paths are resolved whatever source set them.
// GetFullPath leaves absolute paths as they are and roots relative ones: "uploads" under the
// content root /srv/site becomes /srv/site/uploads.
builder.Services.PostConfigure<ApplicationOptions>(options =>
{
    options.HomepageContentLocation = Path.GetFullPath(options.HomepageContentLocation, contentRoot);
    options.AboutPageContentLocation = Path.GetFullPath(options.AboutPageContentLocation, contentRoot);
});
builder.Services.PostConfigure<FileUploadOptions>(options =>
{
    options.UploadFolderPath = Path.GetFullPath(options.UploadFolderPath, contentRoot);
    options.ThumbnailFolderPath = Path.GetFullPath(options.ThumbnailFolderPath, contentRoot);
});

// Data: the context for Identity and a factory for the components, both on ConnectionStrings:Postgres.
builder.Services.AddPostgres<ApplicationDbContext>();
// The providers create a short-lived context per call from this factory. The Scoped lifetime
// registers the factory and its options per scope rather than as singletons.
builder.Services.AddDbContextFactory<ApplicationDbContext>((services, options) =>
    options.UsePostgres(services.GetRequiredService<IConfiguration>().GetRequiredValue("ConnectionStrings:Postgres")),
    ServiceLifetime.Scoped);

// Identity with roles for the admin area.
builder.Services.AddCascadingAuthenticationState();
// Requests are authenticated by the Identity application cookie, and sign-ins from outside
// providers are written to the external cookie.
builder.Services.AddAuthentication(options =>
    {
        options.DefaultScheme = IdentityConstants.ApplicationScheme;
        options.DefaultSignInScheme = IdentityConstants.ExternalScheme;
    })
    .AddIdentityCookies();
builder.Services.AddAuthorization();
// AddRoles provides the RoleManager used at startup and the role data that the admin pages check.
builder.Services.AddIdentityCore<ApplicationUser>()
    .AddRoles<IdentityRole>()
    .AddEntityFrameworkStores<ApplicationDbContext>()
    .AddSignInManager()
    .AddDefaultTokenProviders();

// The app's services.
builder.Services.AddScoped<IImageThumbnailer, ImageThumbnailer>();
builder.Services.AddScoped<IFileAccessManager, FileAccessManager>();
builder.Services.AddScoped<IArchiveCategoryProvider, ArchiveCategoryProvider>();
builder.Services.AddScoped<IArtifactGroupingProvider, ArtifactGroupingProvider>();
builder.Services.AddScoped<IFilePathListingProvider, FilePathListingProvider>();
builder.Services.AddScoped<IArtifactTypeProvider, ArtifactTypeProvider>();
builder.Services.AddScoped<IArtifactStorageLocationProvider, ArtifactStorageLocationProvider>();
builder.Services.AddScoped<IArtifactDefectProvider, ArtifactDefectProvider>();
builder.Services.AddScoped<IListedNameProvider, ListedNameProvider>();
builder.Services.AddScoped<IArchiveEntryTagProvider, ArchiveEntryTagProvider>();
builder.Services.AddScoped<ArtifactGroupingSearch>();
builder.Services.AddScoped<BlogPostSearch>();
builder.Services.AddScoped<ArtifactEntrySharedHelpers>();
builder.Services.AddHttpContextAccessor();
builder.Services.AddScoped<IdentityRedirectManager>();
builder.Services.AddScoped<LoadingStateService>();
builder.Services.AddScoped<LayoutStore>();
builder.Services.AddScoped<ErrorMessages>();
builder.Services.AddScoped<SignalRMessages>();
// LoggingEmailSender writes each mail to the log, where the tests pick up the reset links.
builder.Services.AddSingleton<IEmailSender<ApplicationUser>, LoggingEmailSender>();

var app = builder.Build();

// The scope is disposed once seeding ends, so the context and managers resolved here do not
// outlive startup.
await using (var scope = app.Services.CreateAsyncScope())
{
    var services = scope.ServiceProvider;
    // EnsureCreatedAsync builds the schema from the model only when the database is absent; it
    // does not change an existing schema.
    await services.GetRequiredService<ApplicationDbContext>().Database.EnsureCreatedAsync();

    var roleManager = services.GetRequiredService<RoleManager<IdentityRole>>();
    // Each role is checked first, so a restart skips roles that already exist.
    foreach (var role in new[] { "Admin", "Writer" })
    {
        if (!await roleManager.RoleExistsAsync(role))
        {
            await roleManager.CreateAsync(new IdentityRole(role));
        }
    }

    // The first admin comes from the settings FirstAdmin:Email and FirstAdmin:Password while no user exists.
    var userManager = services.GetRequiredService<UserManager<ApplicationUser>>();
    if (!await userManager.Users.AnyAsync())
    {
        var email = app.Configuration.GetRequiredValue("FirstAdmin:Email");
        // EmailConfirmed is set so that the admin can use flows that need a confirmed address,
        // such as the password reset mail.
        var admin = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, Roles = "Admin" };
        var created = await userManager.CreateAsync(admin, app.Configuration.GetRequiredValue("FirstAdmin:Password"));
        if (!created.Succeeded)
        {
            // If Identity refuses the user, for example because the password breaks its rules,
            // startup stops with Identity's error descriptions joined by spaces.
            throw new InvalidOperationException(string.Join(" ", created.Errors.Select(error => error.Description)));
        }
        await userManager.AddToRoleAsync(admin, "Admin");
    }

    var uploadOptions = services.GetRequiredService<IOptions<FileUploadOptions>>().Value;
    // CreateDirectory does nothing for folders that already exist.
    Directory.CreateDirectory(uploadOptions.UploadFolderPath);
    Directory.CreateDirectory(uploadOptions.ThumbnailFolderPath);
    var applicationOptions = services.GetRequiredService<IOptions<ApplicationOptions>>().Value;
    // Only the folders that hold the content files are made here; the files themselves are not
    // created.
    Directory.CreateDirectory(Path.GetDirectoryName(applicationOptions.HomepageContentLocation)!);
    Directory.CreateDirectory(Path.GetDirectoryName(applicationOptions.AboutPageContentLocation)!);
}

// Authentication runs before authorization so that the role checks see the signed-in user.
// Antiforgery follows both and validates the tokens that the account forms post.
app.UseAuthentication();
app.UseAuthorization();
app.UseAntiforgery();

app.MapStaticAssets();
app.MapControllers();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode();
app.MapAdditionalIdentityEndpoints();

app.Run();
