/*
 * Checks the public archive search page, its sliders, the grouping page, result cards, not-found
 * addresses and the files API against one shared set of seeded groupings. SeedAsync stores, only
 * when no grouping exists yet, a Letters category, two named groupings with entries and uploaded
 * files, a run of ledger groupings and one search-page slider, then returns the harbour grouping
 * with its entries and files. Grouping, Entry and UploadAsync build the inputs handed to the
 * program's publish helper and file manager. Component tests type into rendered pages and wait
 * with a long timeout, while the not-found and file tests call the started site over HTTP and
 * inspect final paths, content types and bytes.
 */
using System.Net;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.ArchiveSearch;
using AlneRa.Blazor.ArtifactGroupingDisplay;
using AlneRa.DataAccess;
using AlneRa.DataAccess.FileAccessManager;
using AlneRa.FileViewer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;

namespace AlneRa.Tests;

/// <summary>
/// The public archive: /search, /archive/{id}, /sr/{id} and /api/files, on groupings stored through
/// ArtifactEntrySharedHelpers.OnGroupingPublished (what the admin form calls) with files uploaded
/// through IFileAccessManager.
/// </summary>
public class PublicArchiveTests : AppComponentTest
{
    public PublicArchiveTests(SiteFactory site) : base(site)
    {
    }

    /// <summary>
    /// The number of ledger groupings seeded; at twenty results a page, 21 gives a second page
    /// holding a single card.
    /// </summary>
    private const int LedgerPages = 21;

    /// <summary>The renders wait on PostgreSQL while other test classes run beside them.</summary>
    private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>Stores the groupings once for the class (the tests of a class run one at a time).</summary>
    private async Task<ArtifactGrouping> SeedAsync()
    {
        // Seeding is skipped when any grouping is stored, so the first test to call this seeds for
        // every later one.
        await using var db = await Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContextAsync();
        if (!await db.ArtifactGroupings.AnyAsync())
        {
            // Two identifier fields; every grouping sets them to B1 and 7, which the grouping page
            // shows joined as B1-7.
            var category = new ArchiveCategory { Name = "Letters", FieldNames = ["Box", "Folder"], FieldDescriptions = ["", ""] };
            await Get<IArchiveCategoryProvider>().CreateCategoryAsync(category);
            var helpers = Get<ArtifactEntrySharedHelpers>();
            // The first harbour entry holds the words most filter tests search: its tags, a listed
            // name, a defect, the transcription and the file harbour.png.
            await helpers.OnGroupingPublished(Grouping(category, "Harbour letters", "Correspondence from the lighthouse keeper",
                Entry("Letter to Oslo", ["maritime", "letter"], ["Ingrid Berg"], ["water stain"], "the winter storms",
                    await UploadAsync("harbour.png", TestFiles.Png()), await UploadAsync("notes.txt", "lighthouse notes"u8.ToArray())),
                Entry("Envelope", ["maritime"], [], [], "", await UploadAsync("envelope.png", TestFiles.Png()))));
            // Barn has no file, and the mill entries carry farm tags instead of maritime ones,
            // which the slider tests rely on.
            await helpers.OnGroupingPublished(Grouping(category, "Farm photographs", "Photos of the mill",
                Entry("Mill", ["farm", "photo"], ["Olav Dahl"], ["torn corner"], "", await UploadAsync("mill.png", TestFiles.Png())),
                Entry("Barn", ["farm"], [], [], "")));
            for (int i = 1; i <= LedgerPages; i++)
            {
                await helpers.OnGroupingPublished(Grouping(category, $"Ledger page {i}", "Accounts", Entry($"Ledger {i}", ["ledger"], [], [], "")));
            }
            // The slider filters on the maritime and letter tags, which exist only after the
            // harbour grouping is published, so it is added last.
            db.SearchPageSliderEntries.Add(new SearchPageSliderEntry { Title = "Maritime letters", FilterTags = await Tags(db, "maritime", "letter") });
            await db.SaveChangesAsync();
        }
        // Returned with entries and files so tests can pick uploaded files by name.
        return await db.ArtifactGroupings.Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Files)
            .SingleAsync(g => g.Title == "Harbour letters");
    }

    private static ArtifactGroupingValidationModel Grouping(ArchiveCategory category, string title, string description, params ArtifactEntryValidationModel[] entries) => new()
    {
        Category = category, Title = title, Description = description, Type = "Correspondence",
        IdentifierFieldValues = [new() { Name = "Box", Value = "B1" }, new() { Name = "Folder", Value = "7" }],
        ArtifactEntries = entries.ToList(),
    };

    /// <summary>
    /// Every entry carries the same UTC date, which the grouping page test looks for in its
    /// displayed form.
    /// </summary>
    private static ArtifactEntryValidationModel Entry(string title, string[] tags, string[] names, string[] defects, string transcription, params FilePathListing[] files) => new()
    {
        Title = title, StorageLocation = "Shelf A", Type = "Paper", Tags = tags.ToList(), ListedNames = names.ToList(),
        Defects = defects.ToList(), FileTextContent = transcription, Files = files.ToList(),
        AssociatedDates = [new DateTime(1921, 3, 4, 0, 0, 0, DateTimeKind.Utc)],
    };

    /// <summary>
    /// Names with no stored tag are simply left out, so an empty name list gives an empty tag list.
    /// </summary>
    private static async Task<List<ArtifactEntryTag>> Tags(ApplicationDbContext db, params string[] names) =>
        await db.ArtifactEntryTags.Where(t => names.Contains(t.Name)).ToListAsync();

    private Task<FilePathListing> UploadAsync(string name, byte[] content) =>
        Get<IFileAccessManager>().UploadFileAsync(new TestFiles.BrowserFile(name, content));

    /// <summary>
    /// The filter is chosen before typing and Enter, so the search runs with that filter.
    /// </summary>
    private static void Search(IRenderedComponent<SearchArchive> page, ArchiveSearchFilterType filter, string terms)
    {
        page.Find("select").Change(filter.ToString());
        page.Find("input").Input(terms);
        page.Find("input").KeyDown(new KeyboardEventArgs { Key = "Enter" });
    }

    /// <summary>
    /// Card titles are read from each card's h5.
    /// </summary>
    private static List<string> CardTitles(IRenderedComponent<SearchArchive> page) =>
        page.FindAll(".mud-card h5").Select(h => h.TextContent.Trim()).ToList();

    // Enter searches, the count shows, the terms go in the address; before that the sliders show.
    [Fact]
    public async Task SearchPageShowsSlidersThenSearchesOnEnter()
    {
        await SeedAsync();
        var page = RenderWithProviders<SearchArchive>();
        // Before any search only the slider cards show, and only the harbour grouping carries both
        // the maritime and letter tags.
        page.WaitForAssertion(() => Assert.Equal(["Harbour letters"], CardTitles(page)), Wait);
        Assert.Contains("Maritime letters", page.Markup);

        Search(page, ArchiveSearchFilterType.All, "storms");

        page.WaitForAssertion(() =>
        {
            Assert.Contains("1 results found", page.Markup);
            Assert.Equal(["Harbour letters"], CardTitles(page));
        }, Wait);
        // The search terms are put in the address as /search/{terms}.
        Assert.EndsWith("/search/storms", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Theory]
    [InlineData(ArchiveSearchFilterType.Tags, "maritime", ArchiveSearchFilterType.Title)]
    [InlineData(ArchiveSearchFilterType.Title, "harbour", ArchiveSearchFilterType.Description)]
    [InlineData(ArchiveSearchFilterType.Description, "lighthouse", ArchiveSearchFilterType.Tags)]
    [InlineData(ArchiveSearchFilterType.Defects, "water stain", ArchiveSearchFilterType.ListedNames)]
    [InlineData(ArchiveSearchFilterType.ListedNames, "Ingrid", ArchiveSearchFilterType.Defects)]
    [InlineData(ArchiveSearchFilterType.Filenames, "harbour.png", ArchiveSearchFilterType.ArtifactTranscriptions)]
    [InlineData(ArchiveSearchFilterType.ArtifactTranscriptions, "storms", ArchiveSearchFilterType.Filenames)]
    [InlineData(ArchiveSearchFilterType.All, "Ingrid", ArchiveSearchFilterType.Title)]
    public async Task EachFilterFindsByItsOwnField(ArchiveSearchFilterType filter, string terms, ArchiveSearchFilterType otherFilter)
    {
        // Each row pairs a filter with terms found only through that field, and another filter
        // under which the same terms match nothing.
        await SeedAsync();
        var page = RenderWithProviders<SearchArchive>();

        Search(page, filter, terms);
        page.WaitForAssertion(() =>
        {
            Assert.Contains("1 results found", page.Markup);
            Assert.Equal(["Harbour letters"], CardTitles(page));
        }, Wait);

        Search(page, otherFilter, terms);
        page.WaitForAssertion(() =>
        {
            // With no results the count line is absent and the page falls back to showing the
            // sliders.
            Assert.DoesNotContain("results found", page.Markup);
            Assert.Contains("Maritime letters", page.Markup);
        }, Wait);
    }

    [Fact]
    public async Task ResultsComeTwentyAPageAndClearBringsBackTheSliders()
    {
        await SeedAsync();
        var page = RenderWithProviders<SearchArchive>();

        // All 21 ledger groupings carry the ledger tag; twenty show on the first page.
        Search(page, ArchiveSearchFilterType.Tags, "ledger");
        page.WaitForAssertion(() =>
        {
            Assert.Contains($"{LedgerPages} results found", page.Markup);
            Assert.Equal(20, CardTitles(page).Count);
        }, Wait);
        // Buttons with empty text are dropped, leaving only the numbered page buttons.
        var pageButtons = page.FindAll(".mud-pagination-item button").Select(b => b.TextContent.Trim()).Where(t => t != "").ToList();
        Assert.Equal(["1", "2"], pageButtons);

        await page.InvokeAsync(() => page.FindAll(".mud-pagination-item button").Single(b => b.TextContent.Trim() == "2").Click());
        // Page two holds only the last ledger grouping.
        page.WaitForAssertion(() => Assert.Equal([$"Ledger page {LedgerPages}"], CardTitles(page)), Wait);

        // Clearing empties the results, brings back the slider cards and resets the address to
        // /search.
        await page.InvokeAsync(() => page.FindAll("button").Last(b => b.TextContent.Trim() == "Clear").Click());
        page.WaitForAssertion(() => Assert.Equal(["Harbour letters"], CardTitles(page)), Wait);
        Assert.DoesNotContain("results found", page.Markup);
        Assert.EndsWith("/search", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Theory]
    [InlineData(new[] { "maritime", "letter" }, new[] { "Harbour letters" })]
    [InlineData(new[] { "farm" }, new[] { "Farm photographs" })]
    [InlineData(new[] { "maritime", "farm" }, new string[0])]
    [InlineData(new string[0], new string[0])]
    public async Task SliderShowsGroupingsWithAnEntryCarryingAllItsTags(string[] tags, string[] expected)
    {
        await SeedAsync();
        await using var db = await Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContextAsync();
        // Tags not stored are dropped, so the empty row gives a slider with no tags, which shows
        // no groupings.
        var entry = new SearchPageSliderEntry { Title = "Slider", FilterTags = await Tags(db, tags) };

        var slider = Render<SearchPageSlider>(p => p.Add(s => s.SliderEntry, entry));

        // A grouping shows only if one of its entries carries every tag; maritime and farm sit on
        // different groupings, so together they match none.
        slider.WaitForAssertion(() => Assert.Equal(expected, slider.FindAll(".mud-card h5").Select(h => h.TextContent.Trim())), Wait);
    }

    // The grouping page, its carousel height, entries, chips and downloads; each view counts once.
    [Fact]
    public async Task GroupingPageShowsTheGroupingAndCountsEachView()
    {
        var grouping = await SeedAsync();
        var harbourPng = grouping.ChildArtifactEntries.SelectMany(e => e.Files).Single(f => f.OriginalName == "harbour.png");
        // The carousel's script call is answered with 240, which must appear as the carousel
        // height.
        JSInterop.Setup<int>("centerImageAndGetHeight", _ => true).SetResult(240);
        // Interactive rendering is the mode that stores a view.
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));

        var page = RenderWithProviders<ArchiveGroupingDisplay>(p => p.Add(d => d.GroupingIdString, grouping.Id.ToString()));

        page.WaitForAssertion(() => Assert.Contains("height: 240px;", page.Markup), Wait);
        foreach (var text in new[] { "Harbour letters", "Correspondence from the lighthouse keeper", "B1-7", "Letters", "Correspondence", "maritime", "Ingrid Berg", "03/04/1921" })
        {
            Assert.Contains(text, page.Markup);
        }
        Assert.Contains($"src=\"/api/files/{harbourPng.Id}\"", page.Markup);
        // Both entries of the harbour grouping are shown.
        Assert.Equal(2, page.FindComponents<ArchiveEntryDisplay>().Count);

        // Clicking the file in the list triggers a JavaScript download whose arguments are the
        // file name, an empty string and the file's bytes in base64.
        page.FindAll(".mud-list-item").First(i => i.TextContent.Trim() == "harbour.png").Click();
        page.WaitForAssertion(() => JSInterop.VerifyInvoke("downloadFileFromBytes"), Wait);
        var download = JSInterop.VerifyInvoke("downloadFileFromBytes");
        Assert.Equal(new object?[] { "harbour.png", "", Convert.ToBase64String(await File.ReadAllBytesAsync(harbourPng.Path)) }, download.Arguments);

        // A second interactive view counts; a prerender (static) view does not.
        foreach (var interactive in new[] { true, false })
        {
            // The extra interactive render adds a view and the static one adds none, so two views
            // are stored in all.
            SetRendererInfo(new RendererInfo(interactive ? "Server" : "Static", interactive));
            var view = Render<ArchiveGroupingDisplay>(p => p.Add(d => d.GroupingIdString, grouping.Id.ToString()));
            view.WaitForAssertion(() => Assert.Contains("Harbour letters", view.Markup), Wait);
        }
        await using var db = await Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContextAsync();
        Assert.Equal(2, (await db.ArtifactGroupings.Include(g => g.ViewCount).SingleAsync(g => g.Id == grouping.Id)).ViewCount!.Views);
    }

    // A file without a viewer (the PDF) is left out and not counted, so the PNG after it is shown.
    [Fact]
    public void CarouselSelectsTheFirstFileItShows()
    {
        // The PDF is listed first but has no viewer, so the carousel shows the PNG with id 2.
        var carousel = RenderWithProviders<FileViewerCarousel>(p => p
            .Add(c => c.FilePathListings, [new() { Id = 1, OriginalName = "scan.pdf" }, new() { Id = 2, OriginalName = "page.png" }]));

        Assert.Contains("src=\"/api/files/2\"", carousel.Markup);
    }

    // The result card with the small image of the grouping's first file, linking to its page.
    [Fact]
    public async Task ResultCardShowsTheFirstFileAndLinksToTheGrouping()
    {
        var grouping = await SeedAsync();

        var card = Render<ArtifactGroupingSearchResult>(p => p.Add(c => c.StringId, grouping.Id.ToString()));

        card.WaitForAssertion(() => Assert.Contains("Harbour letters", card.Markup), Wait);
        var firstFile = grouping.ChildArtifactEntries.SelectMany(e => e.Files).Single(f => f.OriginalName == "harbour.png");
        // The card's media style uses the small thumbnail of the grouping's first file.
        Assert.Contains($"/api/files/{firstFile.Id}/small", card.Find(".mud-card-media").GetAttribute("style"));
        Assert.Equal($"/archive/{grouping.Id}", card.Find("a").GetAttribute("href"));
    }

    // On the circuit the card's parse message must not be replaced by the plain not-found address.
    [Theory]
    [InlineData("abc", "/grouping-not-found/Failed%20to%20parse%20ID")]
    [InlineData("999", "/grouping-not-found")]
    public async Task ResultCardSendsBadIdsToTheNotFoundPage(string id, string address)
    {
        await SeedAsync();

        // abc cannot be parsed and keeps the parse message in the address; 999 parses but is
        // expected to match no grouping.
        var card = Render<ArtifactGroupingSearchResult>(p => p.Add(c => c.StringId, id));

        card.WaitForAssertion(() => Assert.EndsWith(address, Services.GetRequiredService<NavigationManager>().Uri), Wait);
    }

    [Theory]
    [InlineData("/archive/999", "/grouping-not-found", null)]
    [InlineData("/sr/999", "/grouping-not-found", null)]
    [InlineData("/sr/abc", "/grouping-not-found/Failed%20to%20parse%20ID", "Failed to parse ID")]
    public async Task NotFoundAddressesLeadToTheNotFoundPage(string address, string target, string? message)
    {
        await SeedAsync();

        // The default client follows redirects, so the request message holds the final address.
        var response = await Site.CreateClient().GetAsync(address);

        var html = await response.Content.ReadAsStringAsync();
        Assert.Equal(target, response.RequestMessage!.RequestUri!.AbsolutePath);
        Assert.Contains("404: Artifact Not Found!", html);
        if (message != null)
        {
            Assert.Contains(message, html);
        }
    }

    // The files API: the stored file with its type.
    [Fact]
    public async Task FilesApiServesTheStoredFile()
    {
        var file = await UploadAsync("scan.png", TestFiles.Png());

        var response = await Site.CreateClient().GetAsync($"/api/files/{file.Id}");

        // The reply's media type comes from the stored PNG.
        Assert.Equal("image/png", response.Content.Headers.ContentType!.MediaType);
        Assert.Equal(await File.ReadAllBytesAsync(file.Path), await response.Content.ReadAsByteArrayAsync());
    }

    [Theory]
    [InlineData("scan.png", "small", false, "image/webp")]
    [InlineData("scan.png", "large", false, "image/webp")]
    [InlineData("scan.png", "small", true, "image/png")]
    [InlineData("notes.txt", "large", false, "text/plain")]
    public async Task ThumbnailsFallBackToTheOriginal(string name, string size, bool thumbnailsGone, string type)
    {
        // A PNG upload gets thumbnails, served as webp; the text file is plain bytes.
        var file = await UploadAsync(name, name.EndsWith(".png") ? TestFiles.Png() : "notes"u8.ToArray());
        // With both thumbnails deleted, the size routes fall back to the original PNG.
        if (thumbnailsGone)
        {
            File.Delete(file.SmallThumbnailPath!);
            File.Delete(file.LargeThumbnailPath!);
        }

        var response = await Site.CreateClient().GetAsync($"/api/files/{file.Id}/{size}");

        Assert.Equal(type, response.Content.Headers.ContentType!.MediaType);
        // A webp reply is compared with the matching thumbnail file, any other reply with the
        // original.
        var expected = type == "image/webp" ? (size == "small" ? file.SmallThumbnailPath : file.LargeThumbnailPath) : file.Path;
        Assert.Equal(await File.ReadAllBytesAsync(expected!), await response.Content.ReadAsByteArrayAsync());
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("/small", false)]
    [InlineData("/large", false)]
    [InlineData("", true)]
    [InlineData("/small", true)]
    [InlineData("/large", true)]
    public async Task FilesApiAnswers404ForAnUnknownIdOrAFileMissingOnDisk(string suffix, bool missingOnDisk)
    {
        // An id expected to match no file, unless a file is uploaded below and its copies removed
        // from disk.
        int id = 99999;
        if (missingOnDisk)
        {
            var file = await UploadAsync("gone.png", TestFiles.Png());
            // All three copies are deleted so no size route has anything to serve.
            foreach (var path in new[] { file.Path, file.SmallThumbnailPath!, file.LargeThumbnailPath! })
            {
                File.Delete(path);
            }
            id = file.Id;
        }

        var response = await Site.CreateClient().GetAsync($"/api/files/{id}{suffix}");

        Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
    }
}
