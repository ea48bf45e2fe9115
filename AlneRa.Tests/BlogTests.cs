/*
 * Drives the blog's admin posts table, editor and post viewer as rendered components against the
 * started site's database, then checks the stored rows, files on disk and addresses. Grouping
 * stores a category, an uploaded image and a grouping through the program's publish helper. Fill
 * and Publish work the editor through its inputs in a fixed order. Stored reloads a post by title
 * with its tags, groupings and photo, and Create chains Editor, Fill, Publish and Stored, so most
 * tests start from a post made by the real editor. Every UI event goes through On, which finds the
 * element and raises the event inside one renderer call. Posts stay in the shared database between
 * tests, so titles are unique per test and totals are read from the database rather than assumed.
 */
using AlneRa.Blazor.AdminPages;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.Blog;
using AlneRa.DataAccess;
using AlneRa.DataAccess.FileAccessManager;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;

namespace AlneRa.Tests;

/// <summary>
/// The blog's admin table, editor and post page on the started site. The tests share the class's
/// database, so each makes posts, tags and groupings with names of its own.
/// </summary>
public class BlogTests : AppComponentTest
{
    /// <summary>
    /// Dialog host rendered once for the class; the delete confirmation shows in its markup, not
    /// the table's, so tests wait on and click the dialog's buttons through this.
    /// </summary>
    private readonly IRenderedComponent<MudDialogProvider> _dialogs;

    public BlogTests(SiteFactory site) : base(site)
    {
        // The editor and the viewer run as on a circuit (the viewer stores views only there).
        SetRendererInfo(new RendererInfo("Server", isInteractive: true));
        // MudBlazor popovers and dialogs only show when their providers are in the render tree, so
        // both are rendered before any component under test.
        Render<MudPopoverProvider>();
        _dialogs = Render<MudDialogProvider>();
    }

    /// <summary>
    /// Each call creates a new context from the registered factory, and callers dispose it, so no
    /// tracked entity carries over and each read sees what the components saved.
    /// </summary>
    private ApplicationDbContext Db() => Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();

    /// <summary>A grouping with one entry and one image, stored by the program's own helper.</summary>
    private async Task<ArtifactGrouping> Grouping(string title)
    {
        // The category is saved on its own first, so the grouping published below refers to a
        // stored category row.
        await using var db = Db();
        var category = new ArchiveCategory { Name = "Cat " + title, FieldNames = ["Box"] };
        db.ArchiveCategories.Add(category);
        await db.SaveChangesAsync();
        // The image goes through the file manager's real upload, giving a listing with stored
        // paths that the entry carries as its only file.
        var image = await Get<IFileAccessManager>().UploadFileAsync(new TestFiles.BrowserFile(title + ".png", TestFiles.Png()));
        await Get<ArtifactEntrySharedHelpers>().OnGroupingPublished(new ArtifactGroupingValidationModel
        {
            Category = category, Title = title, Type = "Paper",
            IdentifierFieldValues = [new IdentifierFieldValidationModel { Name = "Box", Value = title }],
            ArtifactEntries = [new ArtifactEntryValidationModel { Title = title + " item", StorageLocation = "Shelf", Type = "Paper", Files = [image] }],
        });
        // SingleAsync throws if two groupings share the title, so each caller passes a title no
        // other test uses.
        return await db.ArtifactGroupings.SingleAsync(g => g.Title == title);
    }

    /// <summary>
    /// The tests pass 0 to open the editor on a new post and a stored post's id to edit it.
    /// </summary>
    private IRenderedComponent<BlogEditor> Editor(int id = 0) => Render<BlogEditor>(p => p.Add(e => e.Id, id));

    /// <summary>Finds an element and raises its event in one turn of the renderer, so no render
    /// from the grids' loading comes between them.</summary>
    private static Task On<T>(IRenderedComponent<T> cut, Func<IRenderedComponent<T>, Task> raise) where T : IComponent =>
        cut.InvokeAsync(() => raise(cut));

    /// <summary>Fills the editor as a user does: title, photo, content, tags with Enter, grouping rows.</summary>
    private static async Task Fill(IRenderedComponent<BlogEditor> cut, string? title, bool photo, string? content, string[] tags, params string[] groupings)
    {
        // A null title or content leaves that field as it was loaded, which the edit tests use to
        // keep the stored value.
        if (title != null)
            await On(cut, c => c.Find("input[placeholder='Title']").ChangeAsync(new ChangeEventArgs { Value = title }));
        // The upload is raised on the InputFile component with one PNG named main.png; tests later
        // find that name as the photo's OriginalName.
        if (photo)
            await On(cut, c => { c.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(TestFiles.Png(), "main.png")); return Task.CompletedTask; });
        if (content != null)
            await On(cut, c => c.Find("textarea").ChangeAsync(new ChangeEventArgs { Value = content }));
        foreach (var tag in tags)
        {
            // Each tag is typed with an input event and then added by an Enter key-up; they are
            // raised in separate turns so the typed value is in place before the key is handled.
            await On(cut, c => c.Find("input[placeholder='Add Tags...']").InputAsync(new ChangeEventArgs { Value = tag }));
            await On(cut, c => c.Find("input[placeholder='Add Tags...']").KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
        }
        foreach (var grouping in groupings)
        {
            // The grouping table loads its rows after the first render.
            cut.WaitForAssertion(() => Assert.Contains(cut.FindAll("tbody tr"), r => r.TextContent.Contains(grouping)));
            // Ticks the checkbox of the first row whose text contains the grouping title, so the
            // title must not also appear inside another row's text.
            await On(cut, c => c.FindAll("tbody tr").First(r => r.TextContent.Contains(grouping)).QuerySelector("input[type=checkbox]")!.ChangeAsync(new ChangeEventArgs { Value = true }));
        }
    }

    /// <summary>
    /// Clicks the first button whose text contains Publish; tests read the database straight after
    /// awaiting this.
    /// </summary>
    private static Task Publish(IRenderedComponent<BlogEditor> cut) =>
        On(cut, c => c.FindAll("button").First(b => b.TextContent.Contains("Publish")).ClickAsync(new MouseEventArgs()));

    private static async Task Search<T>(IRenderedComponent<T> cut, string terms) where T : IComponent
    {
        // The component's first text input is taken as its search box; the terms are typed and
        // then Enter is pressed on it.
        await On(cut, c => c.Find("input[type=text]").InputAsync(new ChangeEventArgs { Value = terms }));
        await On(cut, c => c.Find("input[type=text]").KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));
    }

    private async Task<BlogPost> Stored(string title)
    {
        await using var db = Db();
        // AsSplitQuery loads each Include with its own SQL query instead of one join, so the two
        // collections don't multiply each other's rows.
        return await db.BlogPosts.Include(p => p.Tags).Include(p => p.ArtifactGroupings).Include(p => p.MainPhoto)
            .AsSplitQuery().SingleAsync(p => p.Title == title);
    }

    /// <summary>
    /// A photo is always uploaded because a new post is refused without one; no groupings are
    /// picked.
    /// </summary>
    private async Task<BlogPost> Create(string title, string content, params string[] tags)
    {
        var cut = Editor();
        await Fill(cut, title, true, content, tags);
        await Publish(cut);
        return await Stored(title);
    }

    /// <summary>
    /// The navigation manager's current address, read after a publish or a redirect.
    /// </summary>
    private string Uri => Services.GetRequiredService<NavigationManager>().Uri;

    // ---- the posts table, the editor and the post page ----

    [Fact]
    public async Task TablePagesThroughPostsAndEditLinksOpenTheEditor()
    {
        // At least eleven posts guarantee a second page; the total is counted afterwards because
        // other tests' posts share the table.
        for (var i = 0; i < 11; i++)
            await Create($"Paged post {i}", "<p>paging</p>");
        int total;
        await using (var db = Db()) total = await db.BlogPosts.CountAsync();

        var cut = Render<BlogPostsTablePage>();

        // The page offers a link to the editor for a new post.
        Assert.Contains(cut.FindAll("a"), a => a.GetAttribute("href") == "/admin/blogedit");
        // Ten rows a page; the first page is full because the total is at least eleven.
        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count));
        Assert.Contains($"1-10 of {total}", cut.Markup);
        // Column two holds the post id, and the row's edit link must point at the editor for that
        // id.
        var firstId = cut.Find("tbody tr td:nth-child(2)").TextContent.Trim();
        Assert.Equal($"/admin/blogedit/{firstId}", cut.Find("tbody tr a").GetAttribute("href"));

        await On(cut, c => c.Find("button[aria-label='Next page']").ClickAsync(new MouseEventArgs()));
        cut.WaitForAssertion(() =>
        {
            // With a total of 25 the pager reads 11-20 of 25 and shows 10 rows; with a total of 13
            // it reads 11-13 of 13 and shows 3.
            Assert.Contains($"11-{Math.Min(20, total)} of {total}", cut.Markup);
            Assert.Equal(Math.Min(10, total - 10), cut.FindAll("tbody tr").Count);
            // The first page's first id is no longer shown, so the page really moved.
            Assert.DoesNotContain(cut.FindAll("tbody tr td:nth-child(2)"), td => td.TextContent.Trim() == firstId);
        });
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DeleteRemovesTheSelectedPostsOnlyWhenConfirmed(bool confirm)
    {
        // The flag is in the title so each theory case makes its own post and the search finds
        // exactly one row.
        var post = await Create($"Doomed {confirm}", "<p>x</p>");
        var cut = Render<BlogPostTable>();
        await Search(cut, $"Doomed {confirm}");
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        await On(cut, c => c.Find("tbody tr input[type=checkbox]").ChangeAsync(new ChangeEventArgs { Value = true }));

        // The click is started but not awaited: it stays pending while the dialog is open and is
        // awaited only after a dialog button is clicked.
        var deleting = On(cut, c => c.FindAll("button").First(b => b.TextContent.Contains("Delete")).ClickAsync(new MouseEventArgs()));
        _dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete 1 posts?", _dialogs.Markup));
        // Delete confirms and Cancel dismisses; the dialog's button text is compared exactly after
        // trimming.
        await On(_dialogs, c => c.FindAll("button").First(b => b.TextContent.Trim() == (confirm ? "Delete" : "Cancel")).ClickAsync(new MouseEventArgs()));
        await deleting;

        await using var db = Db();
        // The post must still exist exactly when the dialog was cancelled.
        Assert.Equal(!confirm, await db.BlogPosts.AnyAsync(p => p.Id == post.Id));
    }

    [Fact]
    public async Task ATickedRowStaysTickedAcrossRendersAndDeleteRemovesOnlyItAndUnticksIt()
    {
        // Both titles contain Quince so one search shows both rows.
        var ticked = await Create("Quince ticked", "<p>x</p>");
        var kept = await Create("Quince kept", "<p>x</p>");
        var cut = Render<BlogPostTable>();
        await Search(cut, "Quince");
        cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("tbody tr").Count));
        // The checkbox is looked up anew on each call because rendering replaces the row elements.
        AngleSharp.Dom.IElement Box() => cut.FindAll("tbody tr").First(r => r.TextContent.Contains("Quince ticked")).QuerySelector("input[type=checkbox]")!;

        await On(cut, c => Box().ChangeAsync(new ChangeEventArgs { Value = true }));
        // A forced render checks the tick is kept in the table's state and not only in the old
        // markup.
        cut.Render();
        Assert.True(Box().HasAttribute("checked"));

        var deleting = On(cut, c => c.FindAll("button").First(b => b.TextContent.Contains("Delete")).ClickAsync(new MouseEventArgs()));
        _dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete 1 posts?", _dialogs.Markup));
        await On(_dialogs, c => c.FindAll("button").First(b => b.TextContent.Trim() == "Delete").ClickAsync(new MouseEventArgs()));
        await deleting;
        await using var db = Db();
        // Of the two posts, only the unticked one is left.
        Assert.Equal(new[] { kept.Id }, await db.BlogPosts.Where(p => p.Id == ticked.Id || p.Id == kept.Id).Select(p => p.Id).ToListAsync());

        // The deleted row is no longer counted as ticked.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));
        // If the deleted post still counted as ticked, the prompt would ask about 2 posts and the
        // wait on 1 post would fail; Cancel then leaves the kept post stored.
        await On(cut, c => c.Find("tbody tr input[type=checkbox]").ChangeAsync(new ChangeEventArgs { Value = true }));
        deleting = On(cut, c => c.FindAll("button").First(b => b.TextContent.Contains("Delete")).ClickAsync(new MouseEventArgs()));
        _dialogs.WaitForAssertion(() => Assert.Contains("Are you sure you want to delete 1 posts?", _dialogs.Markup));
        await On(_dialogs, c => c.FindAll("button").First(b => b.TextContent.Trim() == "Cancel").ClickAsync(new MouseEventArgs()));
        await deleting;
    }

    [Fact]
    public async Task EditorPublishesANewPostWithPhotoTagsAndGroupings()
    {
        // The grouping is stored first so its row appears in the editor's grouping table.
        var grouping = await Grouping("Harbour letters");
        var cut = Editor();

        await Fill(cut, "Harbour news", true, "<p>The <b>harbour</b> letters.</p>", ["harbour", "ships"], "Harbour letters");
        // A typed tag is cleared from the box once added.
        Assert.Equal("", cut.Find("input[placeholder='Add Tags...']").GetAttribute("value") ?? "");
        await Publish(cut);

        var post = await Stored("Harbour news");
        Assert.Equal("<p>The <b>harbour</b> letters.</p>", post.Content);
        // Tags are sorted before comparing because their order from the database is not fixed.
        Assert.Equal(new[] { "harbour", "ships" }, post.Tags.Select(t => t.Name).Order());
        Assert.Equal(new[] { grouping.Id }, post.ArtifactGroupings.Select(g => g.Id));
        Assert.Equal("main.png", post.MainPhoto!.OriginalName);
        // The upload stores the original plus a small and a large thumbnail, each at its own path.
        Assert.True(File.Exists(post.MainPhoto.Path) && File.Exists(post.MainPhoto.SmallThumbnailPath) && File.Exists(post.MainPhoto.LargeThumbnailPath));
        // After publishing, the editor navigates to the posts table.
        Assert.EndsWith("/admin/blogstable", Uri);
    }

    [Fact]
    public async Task EditorLoadsAPostAndPublishReplacesItsPhotoAndDeletesTheOldOne()
    {
        // Two groupings: the first is picked on creation and the second added on edit, so the
        // stored post must end up with both.
        var first = await Grouping("Mill ledgers");
        var second = await Grouping("Church records");
        var cut = Editor();
        await Fill(cut, "Mill diary", true, "<p>Mill</p>", ["mill"], "Mill ledgers");
        await Publish(cut);
        // The first photo's listing is kept to check that its record and files are gone after the
        // edit.
        var old = (await Stored("Mill diary")).MainPhoto!;

        // A fresh editor is opened on the stored post by id.
        cut = Editor((await Stored("Mill diary")).Id);
        Assert.Equal("Mill diary", cut.Find("input[placeholder='Title']").GetAttribute("value"));
        Assert.Equal("<p>Mill</p>", cut.Find("textarea").GetAttribute("value"));
        Assert.Equal(new[] { "mill" }, cut.FindAll(".mud-chip").Select(c => c.TextContent.Trim()));
        var table = cut.FindComponent<ArchiveGroupingsTable>().Instance;
        // The grouping table marks the post's groupings as selected only once its rows load, hence
        // the wait.
        cut.WaitForAssertion(() => Assert.Single(table.DataGrid!.SelectedItems));
        Assert.Equal(new[] { first.Id }, (await table.SelectedItems()).Select(g => g.Id));

        // Null content keeps the loaded text; the added tag and grouping join those already loaded
        // rather than replacing them.
        await Fill(cut, "Mill diary, edited", true, null, ["water"], "Church records");
        await Publish(cut);

        var post = await Stored("Mill diary, edited");
        // The new upload becomes the main photo, with a different file id.
        Assert.NotEqual(old.Id, post.MainPhoto!.Id);
        Assert.Equal(new[] { first.Id, second.Id }, post.ArtifactGroupings.Select(g => g.Id).Order());
        Assert.Equal(new[] { "mill", "water" }, post.Tags.Select(t => t.Name).Order());
        // The old file record is gone and none of its three files remain on disk.
        Assert.Null(await Get<IFileAccessManager>().GetFile(old.Id));
        Assert.False(File.Exists(old.Path) || File.Exists(old.SmallThumbnailPath) || File.Exists(old.LargeThumbnailPath));
    }

    [Fact]
    public async Task EditorSendsAnUnknownIdToTheNotFoundPageWithItsMessage()
    {
        // Redirects are not followed, so the Location header of the first reply can be read.
        var client = Site.CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });

        var response = await client.GetAsync("/admin/blogedit/987654");
        var location = response.Headers.Location!.AbsoluteUri;
        // The message travels in the address path, percent-encoded.
        Assert.EndsWith("/blog-not-found/No%20blog%20with%20id%20987654%20exists%20in%20the%20database%21", location);
        Assert.Contains("No blog with id 987654 exists in the database!", await client.GetStringAsync(location));
    }

    [Fact]
    public async Task PostPageShowsThePostAndCountsOneViewPerPageLoad()
    {
        var grouping = await Grouping("Lighthouse logs");
        var cut = Editor();
        await Fill(cut, "Lighthouse post", true, "<h2>Lamp</h2><p>Lit in <i>1890</i>.</p>", ["light", "coast"], "Lighthouse logs");
        await Publish(cut);
        var post = await Stored("Lighthouse post");
        // The first file of the grouping's first entry is the image made in Grouping, whose small
        // thumbnail the viewer links to.
        var image = (await Get<IArtifactGroupingProvider>().GetGroupingAsync(grouping.Id))!.ChildArtifactEntries[0].Files[0];

        // The prerendered page (a plain GET) shows the post without storing a view.
        Assert.Contains("Lighthouse post", await Site.CreateClient().GetStringAsync($"/articles/{post.Id}"));
        // This render is interactive, as set in the constructor, and so stores a view.
        var page = Render<BlogPostViewer>(p => p.Add(v => v.ArticleIdString, post.Id.ToString()));

        page.WaitForAssertion(() => Assert.Contains("Related Artifacts", page.Markup));
        Assert.Contains("Lighthouse logs", page.Markup);
        Assert.Contains($"/api/files/{image.Id}/small", page.Markup);
        Assert.Contains($"/api/files/{post.MainPhoto!.Id}/large", page.Markup);
        Assert.Equal(new[] { "light", "coast" }, page.FindAll(".mud-chip").Select(c => c.TextContent.Trim()));
        Assert.Equal("Lamp", page.Find(".dynamic-content-container h2").TextContent);
        // A second render is a second page load; with the prerendered GET adding none, the stored
        // count must be 2.
        var again = Render<BlogPostViewer>(p => p.Add(v => v.ArticleIdString, post.Id.ToString()));
        again.WaitForAssertion(() => Assert.Contains("Lighthouse post", again.Markup));
        await using var db = Db();
        Assert.Equal(2, (await db.BlogPosts.Include(p => p.Views).SingleAsync(p => p.Id == post.Id)).Views!.Views);
    }

    [Theory]
    [InlineData("not-a-number")]
    [InlineData("987654")]
    public void PostPageSendsABadIdToBlogNotFound(string id)
    {
        // A non-numeric id and an id the test expects no post to carry both lead to the bare
        // not-found address.
        var page = Render<BlogPostViewer>(p => p.Add(v => v.ArticleIdString, id));

        page.WaitForAssertion(() => Assert.EndsWith("/blog-not-found", Uri));
    }

    // ---- tags, search strings, the main photo and search ----

    [Fact]
    public async Task ATagWhoseNameIsStoredIsReused()
    {
        var first = await Create("Tagged once", "<p>a</p>", "shared-tag", "own-tag");
        var second = await Create("Tagged twice", "<p>b</p>", "shared-tag");

        // The second post's only tag is the same row as the first post's shared-tag, not a new tag
        // of the same name.
        Assert.Equal(first.Tags.Single(t => t.Name == "shared-tag").Id, second.Tags.Single().Id);
        await using var db = Db();
        Assert.Equal(1, await db.BlogPostTags.CountAsync(t => t.Name == "shared-tag"));
    }

    [Fact]
    public async Task TheSearchStringsHoldTitleContentAndTagsAndAreRebuiltOnUpdate()
    {
        var post = await Create("Index me", "<p>body</p>", "one", "two");
        // Title, content and each tag are joined with a space after each, so both strings end in a
        // space.
        Assert.Equal("Index me <p>body</p> one two ", post.AllSearchString);
        Assert.Equal("one two ", post.TagsSearchString);

        var cut = Editor(post.Id);
        // Only the title and one tag change; no photo or content is given, and both strings must
        // be rebuilt with the new values.
        await Fill(cut, "Index me again", false, null, ["three"]);
        await Publish(cut);

        post = await Stored("Index me again");
        Assert.Equal("Index me again <p>body</p> one two three ", post.AllSearchString);
        Assert.Equal("one two three ", post.TagsSearchString);
    }

    [Fact]
    public async Task APhotoIsRequiredOnlyWhenCreating()
    {
        var cut = Editor();
        // A new post is filled without a photo, then publishing is tried.
        await Fill(cut, "No photo yet", false, "<p>x</p>", []);
        await Publish(cut);

        // The refusal shows as a snackbar, and no post with that title is stored.
        Assert.Contains(Services.GetRequiredService<ISnackbar>().ShownSnackbars, s => s.Message == "A main photo is required");
        await using (var db = Db())
            Assert.False(await db.BlogPosts.AnyAsync(p => p.Title == "No photo yet"));

        var post = await Create("Has a photo", "<p>y</p>");
        // When editing, leaving the photo alone keeps the stored one.
        cut = Editor(post.Id);
        await Fill(cut, "Has a photo, kept", false, null, []);
        await Publish(cut);

        Assert.Equal(post.MainPhoto!.Id, (await Stored("Has a photo, kept")).MainPhoto!.Id);
    }

    [Fact]
    public async Task TheOldPhotoIsKeptWhenTheSaveFails()
    {
        var post = await Create("Failing save", "<p>z</p>");
        var cut = Editor(post.Id);
        // A replacement photo is uploaded in the fill, so the old one would be deleted on a
        // successful save.
        await Fill(cut, "Failing save, renamed", true, null, []);
        // A tag without a name breaks the database's rule, so the save fails.
        cut.Instance.BlogPostModel.Tags.Add(new BlogPostTag { Name = null! });

        // The save fails in the database, so the stored row keeps its old title and photo, and the
        // old photo's record and file stay in place.
        await Publish(cut);

        var stored = await Stored("Failing save");
        Assert.Equal(post.MainPhoto!.Id, stored.MainPhoto!.Id);
        Assert.NotNull(await Get<IFileAccessManager>().GetFile(post.MainPhoto.Id));
        Assert.True(File.Exists(post.MainPhoto.Path));
    }

    [Theory]
    [InlineData(BlogPostSearchFilterType.All, "walrus", true)]
    [InlineData(BlogPostSearchFilterType.All, "quokka", true)]
    [InlineData(BlogPostSearchFilterType.Title, "zephyr", true)]
    [InlineData(BlogPostSearchFilterType.Title, "quokka", false)]
    [InlineData(BlogPostSearchFilterType.Content, "quokka", true)]
    [InlineData(BlogPostSearchFilterType.Content, "walrus", false)]
    [InlineData(BlogPostSearchFilterType.Tags, "walrus", true)]
    [InlineData(BlogPostSearchFilterType.Tags, "zephyr", false)]
    public async Task SearchMatchesOnlyTheFilteredPart(BlogPostSearchFilterType filter, string terms, bool found)
    {
        // The shared post is made by the first case only; later cases find it by title and reuse
        // it.
        await using (var db = Db())
            if (!await db.BlogPosts.AnyAsync(p => p.Title == "Zephyr"))
                await Create("Zephyr", "<p>quokka</p>", "walrus");
        // The search service is used directly, with no component around it.
        var search = Get<BlogPostSearch>();

        await search.Search(terms, filter);

        // The post has Zephyr in its title, quokka in its content and walrus as its tag; each
        // filter must find a word from its own part and miss words from the others.
        Assert.Equal(found, search.SearchResults.Any(p => p.Title == "Zephyr"));
    }

    [Fact]
    public async Task SearchResultsArePagedAndThePagerCountsOnlyMatches()
    {
        // Twelve matching posts give a full first page of ten and two on the second.
        for (var i = 0; i < 12; i++)
            await Create($"Ledger {i}", "<p>catalogue</p>");
        var cut = Render<BlogPostTable>();

        await Search(cut, "ledger");
        cut.WaitForAssertion(() => Assert.Contains("1-10 of 12", cut.Markup));
        await On(cut, c => c.Find("button[aria-label='Next page']").ClickAsync(new MouseEventArgs()));

        // Column three holds the title; the second page is expected to hold the last two posts
        // made, in creation order.
        cut.WaitForAssertion(() => Assert.Equal(new[] { "Ledger 10", "Ledger 11" }, cut.FindAll("tbody tr td:nth-child(3)").Select(td => td.TextContent.Trim())));
    }
}
