/*
 * Checks the site's pages two ways: bUnit renders the Blazor components, and an HTTP client
 * fetches the same pages from the started site. Both sides share one database, the content files
 * and one memory cache, so whatever a rendered editor or slider form saves must show up in a page
 * fetched afterwards. Tests set up their own state first, by writing content files, clearing the
 * home page cache entry or storing rows through a fresh context, and then render or fetch. The
 * slider tests drive the tag autocomplete through small helpers that fire each event on the
 * renderer's dispatcher.
 */
using AlneRa.Blazor.AdminPages;
using AlneRa.Blazor.Components.Layout;
using AlneRa.Blazor.Components.Pages;
using AlneRa.Blazor.Config;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MudBlazor;

namespace AlneRa.Tests;

/// <summary>
/// The site pages and settings: home, about, the admin home, the page editors, the search page
/// sliders and the nav menu, on the started site.
/// </summary>
public class SitePagesTests : AppComponentTest
{
    public SitePagesTests(SiteFactory site) : base(site)
    {
        // bUnit's own options would shadow the site's settings, so the pages get the site's.
        Services.AddSingleton(Get<IOptions<ApplicationOptions>>());
        // The cache is shared as well, so a home cache entry that a test removes, or that a
        // rendered editor replaces, is the one the HTTP requests read.
        Services.AddSingleton(Get<IMemoryCache>());
    }

    private ApplicationOptions Options => Get<IOptions<ApplicationOptions>>().Value;

    /// <summary>
    /// Each call opens a new context that the caller disposes, so checks read the rows as stored
    /// and not entities tracked by an earlier query.
    /// </summary>
    private ApplicationDbContext NewContext() => Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContext();

    /// <summary>
    /// A new client per call; GetStringAsync throws on a non-success status, so a failing page
    /// fails the test.
    /// </summary>
    private async Task<string> GetPage(string path) => await Site.CreateClient().GetStringAsync(path);

    /// <summary>
    /// Tests compare this with an exact list, so any extra snackbar, such as a second validation
    /// message, also fails them.
    /// </summary>
    private IReadOnlyList<string> SnackbarMessages() =>
        Services.GetRequiredService<ISnackbar>().ShownSnackbars.Select(s => s.Message).ToList();

    [Fact]
    public async Task HomeShowsItsButtonsItsHtmlAndTheTenNewestPostsAsCards()
    {
        // Without this, home HTML cached by an earlier test would be shown instead of the file
        // written next.
        Get<IMemoryCache>().Remove(AlneRaConstants.HomePageCacheKey);
        await File.WriteAllTextAsync(Options.HomepageContentLocation, "<p id=\"home-html\">Welcome</p>");
        await using (var context = NewContext())
        {
            // Dated a year ahead so these posts sort newer than any posts that other tests put in
            // the same database.
            var newest = DateTime.UtcNow.AddYears(1);
            // Eleven posts, created at newest plus 1 to 11 minutes; the ten newest are posts 11
            // down to 2, so post 1 must be left out.
            context.BlogPosts.AddRange(Enumerable.Range(1, 11).Select(i => new BlogPost
            {
                Title = $"Home post {i}", Content = $"<p>Body {i}</p>", CreationTime = newest.AddMinutes(i), ModifiedTime = newest,
            }));
            await context.SaveChangesAsync();
        }

        var home = Render<Home>();

        Assert.Equal(["Artifacts", "Featured Artifacts", "Blog Posts"], home.FindAll(".mud-grid .mud-button-label").Select(b => b.TextContent.Trim()));
        Assert.Equal("/#latest-blog-posts", home.FindAll(".mud-grid a.mud-button").Single(b => b.TextContent.Trim() == "Blog Posts").GetAttribute("href"));
        // WaitForElement retries until the content appears in a later render.
        Assert.Equal("Welcome", home.WaitForElement("#home-html").TextContent);
        // The Blog Posts button leads to the posts.
        home.WaitForAssertion(() => Assert.Equal(
            Enumerable.Range(2, 10).Reverse().Select(i => $"Home post {i}"),
            home.FindAll("#latest-blog-posts .mud-card .mud-typography-h5").Select(t => t.TextContent)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task AboutShowsItsHtmlOrTheNotFoundMessage(bool fileExists)
    {
        // Clearing first means the false case cannot see a file left by the true case or by
        // another test.
        File.Delete(Options.AboutPageContentLocation);
        if (fileExists)
        {
            await File.WriteAllTextAsync(Options.AboutPageContentLocation, "<p>About us</p>");
        }

        // Fetched over HTTP, so the started site reads the file itself rather than a rendered
        // component.
        var page = await GetPage("/about");

        Assert.Equal(fileExists, page.Contains("<p>About us</p>"));
        Assert.Equal(!fileExists, page.Contains("HTML file not found for about page"));
    }

    [Fact]
    public void AdminHomeTabsSwitchToTheirLinks()
    {
        var admin = Render<AdminHome>();
        // Queried again after each click, because the panel's links change with the active tab.
        string[] Links() => admin.FindAll(".mud-tabs-panels a").Select(a => a.GetAttribute("href")!).ToArray();

        Assert.Equal(["/admin/homepageeditor", "/admin/searchpage", "/admin/aboutpageeditor", "/admin/blogstable"], Links());
        admin.FindAll(".mud-tab")[1].Click();
        Assert.Equal(["/admin/archiveadmin", "/admin/userstable", "/Identity/Account/Register"], Links());
        admin.FindAll(".mud-tab")[2].Click();
        Assert.Equal(["/admin/import-analysis"], Links());
    }

    [Theory]
    [InlineData(typeof(AboutPageEditor), "/about")]
    [InlineData(typeof(HomePageEditor), "/")]
    public async Task EditorPreviewsTheMarkdownAndSavesHtmlThatItsPageShowsAtOnce(Type editor, string path)
    {
        // DynamicComponent lets one theory render either editor type.
        var cut = RenderWithProviders<DynamicComponent>(p => p.Add(d => d.Type, editor));

        cut.Find("textarea").Input($"# Saved {editor.Name}\n\nSome **bold** words");
        Assert.Contains("<strong>bold</strong>", cut.Find(".mud-markdown-body").InnerHtml);
        // The split button's first button saves.
        await cut.Find(".rz-splitbutton button").ClickAsync(new MouseEventArgs());

        var location = editor == typeof(AboutPageEditor) ? Options.AboutPageContentLocation : Options.HomepageContentLocation;
        // The stored file holds the converted HTML, one block per line, not the Markdown typed in.
        Assert.Equal($"<h1>Saved {editor.Name}</h1>\n<p>Some <strong>bold</strong> words</p>\n", await File.ReadAllTextAsync(location));
        // Fetched right after saving, so any HTML the page caches must already have been replaced.
        Assert.Contains($"<h1>Saved {editor.Name}</h1>", await GetPage(path));
        Assert.Contains("Saved", SnackbarMessages());
    }

    [Fact]
    public async Task HomeKeepsItsCachedHtmlUntilTheEditorSaves()
    {
        await File.WriteAllTextAsync(Options.HomepageContentLocation, "<p>first</p>");
        Get<IMemoryCache>().Remove(AlneRaConstants.HomePageCacheKey);
        // This first fetch fills the cache from the file.
        Assert.Contains("<p>first</p>", await GetPage("/"));

        await File.WriteAllTextAsync(Options.HomepageContentLocation, "<p>written behind the cache</p>");
        // The file changed, but the page still serves the cached HTML.
        Assert.Contains("<p>first</p>", await GetPage("/"));

        var editor = RenderWithProviders<HomePageEditor>();
        editor.Find("textarea").Input("from the editor");
        await editor.Find(".rz-splitbutton button").ClickAsync(new MouseEventArgs());
        // Saving in the editor replaces the cached HTML; the plain text comes back wrapped as a
        // paragraph.
        Assert.Contains("<p>from the editor</p>", await GetPage("/"));
    }

    [Fact]
    public async Task HomeEditorKeepsTheChosenTheme()
    {
        // The select's options render in the popover provider, so they can only be found and
        // clicked there.
        var popovers = Render<MudPopoverProvider>();
        var editor = Render<HomePageEditor>();
        var themeSelect = editor.FindComponent<MudSelect<Theme>>();

        await themeSelect.Find(".mud-input-control").MouseDownAsync(new MouseEventArgs());
        var forest = popovers.WaitForElements(".mud-list-item").Single(i => i.TextContent.Trim() == "Forest");
        await forest.ClickAsync(new MouseEventArgs());
        // Typing after choosing a theme must not reset it; both the component value and the shown
        // input text are checked.
        await editor.Find("textarea").InputAsync(new ChangeEventArgs { Value = "typed after choosing" });

        Assert.Equal(Theme.Forest, themeSelect.Instance.Value);
        Assert.Equal("Forest", themeSelect.Find("input").GetAttribute("value"));
    }

    // The search page sliders.

    // Each event is found and fired on the renderer's dispatcher, so the render that follows the
    // page's asynchronous slider load cannot slip in between.
    private static Task Fire(IRenderedComponent<SearchPageSettings> settings, Func<IRenderedComponent<SearchPageSettings>, Task> action) =>
        settings.InvokeAsync(() => action(settings));

    /// <summary>
    /// Found again on each call, because a render can replace the input element.
    /// </summary>
    private static AngleSharp.Dom.IElement TagBox(IRenderedComponent<SearchPageSettings> settings) =>
        settings.FindComponent<MudAutocomplete<string>>().Find("input");

    private async Task<IRenderedComponent<SearchPageSettings>> RenderSliderSettings(string title, string description = "")
    {
        var settings = RenderWithProviders<SearchPageSettings>();
        // Fields are located by their placeholders; each change is fired separately so each
        // completes before the next.
        await Fire(settings, s => s.FindAll("input").First(i => i.GetAttribute("placeholder") == "Title").ChangeAsync(new ChangeEventArgs { Value = title }));
        await Fire(settings, s => s.FindAll("input").First(i => i.GetAttribute("placeholder") == "Description").ChangeAsync(new ChangeEventArgs { Value = description }));
        return settings;
    }

    /// <summary>Presses Enter in the tag box, as the user adds the tag typed there (the browser
    /// sends a change event between key down and key up).</summary>
    private static async Task PressEnter(IRenderedComponent<SearchPageSettings> settings, string typed = "")
    {
        // Key down, change, key up, in the order the browser sends them; the change carries the
        // text still in the box.
        await Fire(settings, s => TagBox(s).KeyDownAsync(new KeyboardEventArgs { Key = "Enter" }));
        await Fire(settings, s => TagBox(s).ChangeAsync(new ChangeEventArgs { Value = typed }));
        await Fire(settings, s => TagBox(s).KeyUpAsync(new KeyboardEventArgs { Key = "Enter" }));
    }

    private static async Task EnterTag(IRenderedComponent<SearchPageSettings> settings, string tag)
    {
        await Fire(settings, s => TagBox(s).InputAsync(new ChangeEventArgs { Value = tag }));
        var autocomplete = settings.FindComponent<MudAutocomplete<string>>();
        // Waits until the autocomplete has taken the typed text, since Enter adds whatever value
        // it holds then.
        autocomplete.WaitForAssertion(() => Assert.Equal(tag, autocomplete.Instance.Value));
        await PressEnter(settings, tag);
        // An emptied box shows the tag was turned into a chip.
        Assert.Equal("", TagBox(settings).GetAttribute("value"));
    }

    /// <summary>
    /// Single also checks that exactly one Add Slider button exists.
    /// </summary>
    private static Task AddSlider(IRenderedComponent<SearchPageSettings> settings) =>
        Fire(settings, s => s.FindAll("button").Single(b => b.TextContent.Trim() == "Add Slider").ClickAsync(new MouseEventArgs()));

    private async Task<SearchPageSliderEntry?> StoredSlider(string title)
    {
        await using var context = NewContext();
        // Include loads the slider's tags; the result is null when no slider has that title.
        return await context.SearchPageSliderEntries.Include(s => s.FilterTags).SingleOrDefaultAsync(s => s.Title == title);
    }

    private async Task<string> StoreTag(string prefix)
    {
        // The GUID suffix keeps names unique across tests sharing the database, for example
        // "stored-" followed by 32 hex digits.
        var name = $"{prefix}-{Guid.NewGuid():N}";
        await using var context = NewContext();
        context.ArtifactEntryTags.Add(new ArtifactEntryTag { Name = name });
        await context.SaveChangesAsync();
        return name;
    }

    [Fact]
    public async Task AddedSliderIsStoredWithItsTitleDescriptionAndTagsAndShowsOnSearch()
    {
        var tag = await StoreTag("stored");
        var settings = await RenderSliderSettings("Family photos", "From the album");

        await EnterTag(settings, tag);
        // This second tag is not stored beforehand, so the slider must keep a stored tag and a new
        // one alike.
        await EnterTag(settings, "new-" + tag);
        Assert.Equal([tag, "new-" + tag], settings.FindAll(".mud-chip").Select(c => c.TextContent));
        await AddSlider(settings);

        var slider = await StoredSlider("Family photos");
        Assert.Equal("From the album", slider!.Description);
        // Sorted because the stored order of the tags is not fixed.
        Assert.Equal(["new-" + tag, tag], slider.FilterTags.Select(t => t.Name).Order());
        Assert.Contains("Added slider", SnackbarMessages());
        Assert.Contains("Title: Family photos", settings.Markup);
        var search = await GetPage("/search");
        Assert.Contains("Family photos", search);
        Assert.Contains("From the album", search);
    }

    [Fact]
    public async Task TagBoxSuggestsStoredTags()
    {
        var tag = await StoreTag("suggested");
        var popovers = Render<MudPopoverProvider>();
        var settings = Render<SearchPageSettings>();

        // The first 12 characters, such as "suggested-" plus two hex digits, are only a prefix of
        // the stored name.
        await settings.InvokeAsync(() => TagBox(settings).InputAsync(new ChangeEventArgs { Value = tag[..12] }));

        popovers.WaitForAssertion(() => Assert.Contains(tag, popovers.FindAll(".mud-list-item").Select(i => i.TextContent.Trim())));
    }

    [Theory]
    [InlineData("", "a-tag", "A slider title is required.")]
    [InlineData("No tag", null, "At least one tag is required")]
    [InlineData("Blank tag", "", "At least one tag is required")]
    public async Task SliderWithoutTitleOrTagGetsItsMessageAndStoresNothing(string title, string? tag, string message)
    {
        var settings = await RenderSliderSettings(title);
        if (tag == "")
        {
            await PressEnter(settings);
        }
        else if (tag is not null)
        {
            await EnterTag(settings, tag);
        }

        await AddSlider(settings);

        // Exactly one message, so a slider with a tag but no title reports only the title.
        Assert.Equal([message], SnackbarMessages());
        await using var context = NewContext();
        Assert.False(await context.SearchPageSliderEntries.AnyAsync(s => s.Title == title));
    }

    [Theory]
    [InlineData(1)]
    [InlineData(2)]
    public async Task StoredTagIsReusedOnceHoweverOftenEnterIsPressed(int enterCount)
    {
        var tag = await StoreTag("reused");
        var title = $"Reuse {enterCount}";
        var settings = await RenderSliderSettings(title);

        await EnterTag(settings, tag);
        // Extra presses of Enter on the now empty box; the slider still holds the tag once and the
        // table a single row with that name.
        for (var i = 1; i < enterCount; i++)
        {
            await PressEnter(settings);
        }
        await AddSlider(settings);

        var slider = await StoredSlider(title);
        Assert.Equal([tag], slider!.FilterTags.Select(t => t.Name));
        await using var context = NewContext();
        Assert.Equal(1, await context.ArtifactEntryTags.CountAsync(t => t.Name == tag));
    }

    [Fact]
    public async Task RemovedChipLeavesItsTagOutAndDeleteRemovesTheSlider()
    {
        var kept = await StoreTag("kept");
        var settings = await RenderSliderSettings("Chips");
        await EnterTag(settings, kept);
        await EnterTag(settings, "dropped");
        // The close button of the second chip, "dropped", which was never stored, so only the kept
        // tag remains.
        await Fire(settings, s => s.FindAll(".mud-chip button")[1].ClickAsync(new MouseEventArgs()));
        await AddSlider(settings);
        Assert.Equal(kept, Assert.Single((await StoredSlider("Chips"))!.FilterTags).Name);

        // The delete button is the first button inside the stored slider's paper.
        await Fire(settings, s => s.FindAll(".mud-paper").Single(p => p.TextContent.Contains("Title: Chips")).QuerySelector("button")!.ClickAsync(new MouseEventArgs()));

        Assert.DoesNotContain("Title: Chips", settings.Markup);
        Assert.Null(await StoredSlider("Chips"));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NavMenuShowsHomeAndTheAccountLinksBySignInState(bool signedIn)
    {
        var auth = this.AddAuthorization();
        if (signedIn)
        {
            auth.SetAuthorized("reader@alnera.local");
        }
        // The logout form takes its return URL from the current address, so "/about" should come
        // back as "about".
        Services.GetRequiredService<NavigationManager>().NavigateTo("/about");

        var nav = Render<NavMenu>();

        var links = nav.FindAll("a.mud-nav-link").Select(a => (a.TextContent.Trim(), a.GetAttribute("href"))).ToList();
        // The Home link's href is empty, relative to the base address.
        Assert.Contains(("Home", ""), links);
        Assert.Equal(!signedIn, links.Contains(("Login", "Account/Login")) && links.Contains(("Register", "Account/Register")));
        Assert.Equal(signedIn, links.Contains(("reader@alnera.local", "Account/Manage")));
        var logout = nav.FindAll("form");
        // The logout form is the only form in the menu, and it shows only when signed in.
        Assert.Equal(signedIn ? 1 : 0, logout.Count);
        if (signedIn)
        {
            Assert.Equal("Account/Logout", logout[0].GetAttribute("action"));
            Assert.Equal("about", logout[0].QuerySelector("input[name=ReturnUrl]")!.GetAttribute("value"));
        }
    }
}
