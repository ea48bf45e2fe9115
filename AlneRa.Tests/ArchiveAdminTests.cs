/*
 * Tests the archive admin components end to end. Each test renders a component over the started
 * site's services and drives it as a browser would, through inputs, clicks, key events, file
 * uploads and dialog answers. It then checks both the markup and the rows read back through a
 * fresh database context. Page renders the popover and dialog providers before the component and
 * keeps the dialog host in _dialogs, which Open, Click and every dialog assertion run on, so each
 * test calls Page before any of them. Token makes names unique, so tests sharing one database find
 * only their own rows. Model and NewCategory build data with the two identifier fields Box and
 * Folder, valued 1 and 2, which the stored grouping reports as the identifier 1-2.
 */
using System.ComponentModel.DataAnnotations;
using AlneRa.Blazor.AdminPages;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.ArchiveSearch;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;
using AlneRa.DataAccess.FileAccessManager;
using AngleSharp.Dom;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using MudBlazor;

namespace AlneRa.Tests;

/// <summary>
/// Categories, the new-grouping form with uploads and entry cards, the suggestion boxes
/// and the groupings table, rendered through bUnit over the started site and its database.
/// </summary>
public class ArchiveAdminTests : AppComponentTest
{
    /// <summary>
    /// One PNG byte array serves every upload. The size-limit test sets the maximum to exactly its
    /// length, so this file fits and a copy one byte longer does not.
    /// </summary>
    private static readonly byte[] Png = TestFiles.Png();

    /// <summary>
    /// Null until Page runs. Page replaces it on every call, so dialogs are always looked for in
    /// the host of the latest render.
    /// </summary>
    private IRenderedComponent<MudDialogProvider> _dialogs = null!;

    /// <summary>
    /// The registration puts the site's own options instance in the bUnit container, ahead of the
    /// fallback scope. A test that registers another instance later replaces it, as the drop-box
    /// size test does.
    /// </summary>
    public ArchiveAdminTests(SiteFactory site) : base(site)
    {
        // MudBlazor's options registration would otherwise answer the drop box with empty settings.
        Services.AddSingleton(Scope.ServiceProvider.GetRequiredService<IOptions<FileUploadOptions>>());
    }

    [Fact]
    public async Task Categories_are_added_edited_and_deleted_after_asking()
    {
        // The token keeps this category's name unique, so SingleAsync on the name finds exactly
        // one row even with other tests' categories present.
        var name = "Letters " + Token();
        var cut = Page<ViewAddCategoriesComponent>();

        // Open returns at once with a task that ends only when the dialog is answered. That task
        // is awaited after OK, so the save has finished before the database is read.
        var adding = Open(() => Button(cut, "Add Category"));
        var dialog = _dialogs.FindComponent<CategoryCreatorDialog>();
        // Before any field is named, the preview shows the default field name; its angle brackets
        // appear HTML-escaped in the markup.
        Assert.Contains("&lt;Field 1&gt;", dialog.Markup);
        Input(dialog, "Category Name").Change(name);
        Input(dialog, "Field Separator").Change(".");
        // Raising the field count to 2 adds a second field that keeps its default name, Field 2,
        // since only the first one is renamed below.
        await SetValue<MudNumericField<int>, int>(dialog, "Number of fields in the item identifiers", 2);
        Input(dialog, "Field Name").Change("Box");
        // The description input must not carry the field count, 2, as its maxlength.
        Assert.NotEqual("2", Input(dialog, "Field Description").GetAttribute("maxlength"));
        Input(dialog, "Field Description").Change("The box the letters lie in");
        // With the separator "." and the first field named Box, the preview becomes <Box>.<Field
        // 2>, escaped in the markup.
        Assert.Contains("&lt;Box&gt;.&lt;Field 2&gt;", dialog.Markup);
        await Click(() => Button(_dialogs, "OK"));
        await adding;

        // The unnamed second field is stored under its default name and with an empty description,
        // so both lists keep one element per field.
        var stored = await Db(c => c.ArchiveCategories.SingleAsync(x => x.Name == name));
        Assert.Equal(".", stored.FieldSeparator);
        Assert.Equal(["Box", "Field 2"], stored.FieldNames);
        Assert.Equal(["The box the letters lie in", ""], stored.FieldDescriptions);

        // The category list updates after the dialog closes, so the test waits for the new name
        // before clicking its list item.
        cut.WaitForAssertion(() => Assert.Contains(name, cut.Markup));
        // Clicking the item itself, not its button, opens the edit dialog already filled with the
        // stored name.
        var editing = Open(() => cut.FindAll(".mud-list-item").Single(i => i.TextContent.Contains(name)));
        Assert.Equal(name, Input(_dialogs, "Category Name").GetAttribute("value"));
        Input(_dialogs, "Category Name").Change(name + " edited");
        await Click(() => Button(_dialogs, "OK"));
        await editing;
        Assert.Equal(name + " edited", (await Db(c => c.ArchiveCategories.SingleAsync(x => x.Id == stored.Id))).Name);

        // DeleteCategory clicks the button inside the item; the deletion waits for a confirmation
        // dialog that names the category.
        var deleting = DeleteCategory(cut, name + " edited");
        Assert.Contains("Delete " + name + " edited?", _dialogs.Markup);
        await Click(() => Button(_dialogs, "Delete"));
        await deleting;
        Assert.False(await Db(c => c.ArchiveCategories.AnyAsync(x => x.Id == stored.Id)));
        Assert.DoesNotContain(name, cut.Markup);
    }

    [Fact]
    public async Task A_category_that_groupings_use_is_not_deleted()
    {
        var category = await NewCategory();
        // The grouping is published straight through the helpers rather than the form, only so the
        // category has a grouping using it.
        await Get<ArtifactEntrySharedHelpers>().OnGroupingPublished(Model(category, "Kept " + Token(), "One"));
        var cut = Page<ViewAddCategoriesComponent>();

        var deleting = DeleteCategory(cut, category.Name);
        await Click(() => Button(_dialogs, "Delete"));

        // The refusal comes as a second dialog after Delete is confirmed, and it appears
        // asynchronously, hence the wait.
        _dialogs.WaitForAssertion(() => Assert.Contains(category.Name + " is used by archive groupings.", _dialogs.Markup));
        await Click(() => Button(_dialogs, "OK"));
        await deleting;
        // After the refusal is acknowledged, the category row is still there.
        Assert.True(await Db(c => c.ArchiveCategories.AnyAsync(x => x.Id == category.Id)));
    }

    [Fact]
    public async Task A_new_grouping_with_an_upload_is_published_and_the_form_starts_empty()
    {
        var name = "Diaries " + Token();
        var title = "Diary " + Token();
        var cut = Page<ArchiveManagement>();
        var form = cut.FindComponent<AddArchiveGroupingComponent>();

        // The + button creates a category without leaving the form.
        var adding = Open(() => form.Find(".mud-fab"));
        // The new category gets only a name, so its single identifier field keeps the default name
        // Field 1 that the form fills below.
        Input(_dialogs, "Category Name").Change(name);
        await Click(() => Button(_dialogs, "OK"));
        await adding;
        var category = await Db(c => c.ArchiveCategories.SingleAsync(x => x.Name == name));

        var categoryBox = form.FindComponent<MudAutocomplete<ArchiveCategory>>().Instance;
        // The search is given the name in upper case and still finds the category, so the matching
        // ignores case.
        Assert.Contains(await categoryBox.SearchFunc!(name.ToUpper(), default), c => c.Id == category.Id);
        // Empty text still lists categories, at least this test's own and at most 25.
        Assert.InRange((await categoryBox.SearchFunc("", default)).Count(), 1, 25);
        // The category is chosen by raising ValueChanged directly rather than clicking through the
        // autocomplete's popover.
        await form.InvokeAsync(() => categoryBox.ValueChanged.InvokeAsync(category));

        await SetValue<MudTextField<string>, string>(form, "Grouping Title", title);
        await SetValue<MudAutocomplete<string>, string>(form, "Artifact Type", "Diary");
        // Choosing a file only stages it; the Upload click stores it and adds one entry card per
        // stored file.
        form.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "page.png"));
        await Click(() => Button(form, "Upload"));
        // Cards appear once the upload has finished asynchronously, so the test waits for the
        // state rather than reading it at once.
        await form.WaitForStateAsync(() => form.FindComponents<ArchiveEntryCreatorCard>().Count == 1);
        var card = form.FindComponent<ArchiveEntryCreatorCard>();
        // The card's first file is the stored listing, and the test reads its row back by id to
        // check that the file exists on disk.
        var listing = await Db(c => c.ArtifactFilePaths.SingleAsync(f => f.Id == card.Instance.Model.Files[0].Id));
        Assert.True(File.Exists(listing.Path));

        await SetValue<MudTextField<string>, string>(card, "Archive Item Title", "First page");
        await SetValue<MudAutocomplete<string>, string>(card, "Storage Location", "Shelf 3");
        await SetValue<MudAutocomplete<string>, string>(card, "Artifact Type", "Diary");
        // The identifier field is still empty, so the form shows its alert and Publish stays disabled.
        Assert.Contains("All identifier fields must be filled in.", form.Markup);
        Assert.True(Button(form, "Publish").HasAttribute("disabled"));
        // Filling the one identifier field clears the alert and enables Publish within the same
        // render.
        await SetValue<MudTextField<string>, string>(form, "Field 1", "D7");
        Assert.DoesNotContain("All identifier fields must be filled in.", form.Markup);
        Assert.False(Button(form, "Publish").HasAttribute("disabled"));

        await Click(() => Button(form, "Publish"));

        // Entries and their files are loaded with the grouping, so the single entry's single file
        // can be matched to the uploaded listing.
        var grouping = await Db(c => c.ArtifactGroupings.Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Files).SingleAsync(g => g.Title == title));
        Assert.Equal("D7", grouping.ArtifactGroupingIdentifier);
        Assert.Equal(listing.Id, Assert.Single(Assert.Single(grouping.ChildArtifactEntries).Files).Id);
        // Full-text search on the stored search vector finds the new grouping by the word page.
        Assert.True(await Db(c => c.ArtifactGroupings.AnyAsync(g => g.Id == grouping.Id && g.AllSearchVector!.Matches("page"))));
        // After publishing, the form is reset: no cards, no chip for the uploaded file, and
        // Publish disabled again.
        Assert.Empty(form.FindComponents<ArchiveEntryCreatorCard>());
        Assert.DoesNotContain("page.png", form.Markup);
        Assert.True(Button(form, "Publish").HasAttribute("disabled"));
    }

    [Fact]
    public async Task A_card_delete_drops_its_chip_Clear_asks_first_and_Cancel_returns_to_admin()
    {
        // Unique file names let the test find b's row by OriginalName alone and check that a's
        // chip is gone.
        var a = $"a-{Token()}.png";
        var b = $"b-{Token()}.png";
        var cut = Page<ArchiveManagement>();
        var form = cut.FindComponent<AddArchiveGroupingComponent>();
        form.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, a), InputFileContent.CreateFromBinary(Png, b));
        await Click(() => Button(form, "Upload"));
        await form.WaitForStateAsync(() => form.FindComponents<ArchiveEntryCreatorCard>().Count == 2);

        // Delete on the first card removes that card and the chip for its file a; the card for b
        // stays.
        await Click(() => form.FindComponents<ArchiveEntryCreatorCard>()[0].FindAll("button").First(x => x.TextContent.Trim() == "Delete"));
        Assert.Single(form.FindComponents<ArchiveEntryCreatorCard>());
        Assert.DoesNotContain(a, form.Markup);

        // The first Clear is cancelled, and the single card proves nothing was removed.
        var clearing = Open(() => Button(form, "Clear"));
        await Click(() => Button(_dialogs, "Cancel"));
        await clearing;
        Assert.Single(form.FindComponents<ArchiveEntryCreatorCard>());
        // The path is read before the confirmed Clear because Clear deletes the row that holds it.
        var path = (await Db(c => c.ArtifactFilePaths.SingleAsync(f => f.OriginalName == b))).Path;
        clearing = Open(() => Button(form, "Clear"));
        Assert.Contains("Are you sure you want to clear files?", _dialogs.Markup);
        await Click(() => Button(_dialogs, "Clear"));
        await clearing;

        Assert.Empty(form.FindComponents<ArchiveEntryCreatorCard>());
        // A confirmed Clear removes the cards, the file on disk and its ArtifactFilePaths row.
        Assert.False(File.Exists(path));
        Assert.False(await Db(c => c.ArtifactFilePaths.AnyAsync(f => f.OriginalName == b)));

        // Cancel leaves the form and navigates to the admin page.
        await Click(() => Button(form, "Cancel"));
        Assert.EndsWith("/admin", Services.GetRequiredService<NavigationManager>().Uri);
    }

    [Fact]
    public async Task A_cards_fields_are_kept_when_its_alerts_appear_so_typing_keeps_its_place()
    {
        // An empty storage location makes the card's check produce its storage-location alert.
        var model = Model(new ArchiveCategory { Name = "C" }, "Title", "Entry");
        model.ArtifactEntries[0].StorageLocation = "";
        var form = Page<AddArchiveGroupingComponent>(p => p.Add(c => c.Model, model));
        var card = form.FindComponent<ArchiveEntryCreatorCard>();
        // The field component instances are captured before the alert shows.
        var fields = card.FindComponents<MudTextField<string>>().Select(c => c.Instance).ToList();

        await card.InvokeAsync(() => card.Instance.OnInputsChanged());

        Assert.Contains("Every archive item needs a storage location.", card.Markup);
        // The same instances are still present after the alert, so showing the alert does not
        // rebuild the fields; per the test name, this is what lets typing keep its place.
        Assert.Equal(fields, card.FindComponents<MudTextField<string>>().Select(c => c.Instance));
    }

    [Fact]
    public async Task A_cards_chip_box_is_empty_after_Enter_adds_its_chip()
    {
        var form = Page<AddArchiveGroupingComponent>(p => p.Add(c => c.Model, Model(new ArchiveCategory { Name = "C" }, "Title", "Entry")));
        // Of the card's autocompletes, the chip box for listed names is the one with this
        // placeholder.
        var box = form.FindComponents<MudAutocomplete<string>>().First(c => c.Instance.Placeholder == "Add Listed Names...");

        // The typed text must reach the box's Value before Enter is sent, so the test waits for
        // it.
        await box.InvokeAsync(() => box.Find("input").InputAsync(new ChangeEventArgs { Value = "harvest" }));
        box.WaitForAssertion(() => Assert.Equal("harvest", box.Instance.Value));
        // As the browser sends them: key down, a change event, key up.
        await box.InvokeAsync(() => box.Find("input").KeyDownAsync(Key.Enter));
        // The change event carries the same text between key down and key up, and it must not add
        // a second chip or bring the text back.
        await box.InvokeAsync(() => box.Find("input").ChangeAsync(new ChangeEventArgs { Value = "harvest" }));
        await box.InvokeAsync(() => box.Find("input").KeyUpAsync(Key.Enter));

        // Exactly one chip holds the text, and the box's input is empty again.
        Assert.Equal("harvest", form.Find(".mud-chip").TextContent);
        Assert.Equal("", box.Find("input").GetAttribute("value"));
    }

    [Fact]
    public async Task The_edit_dialog_lists_an_entrys_extra_files()
    {
        var token = Token();
        // The model's entry holds main.png and extra.png, both stored through the file manager.
        var model = await ModelWithAStoredExtraFile($"{token} extras");
        await Get<ArtifactEntrySharedHelpers>().OnGroupingPublished(model);
        var cut = Page<ArchiveGroupingsTable>();
        var terms = cut.FindComponent<ArchiveSearchBar>().Find("input");
        terms.Input(token);
        await terms.KeyDownAsync(Key.Enter);
        // Only this grouping's title contains the token, so a search for it leaves a single row.
        cut.WaitForAssertion(() => Assert.Single(cut.FindAll("tbody tr")));

        // The last button in a row opens the edit dialog. The returned task is discarded because
        // the dialog is never answered in this test.
        _ = Open(() => cut.FindAll("tbody tr")[0].QuerySelectorAll("button").Last());

        var dropBox = _dialogs.FindComponent<ArchiveEntryCreatorCard>().FindComponent<UploadDropBox>();
        // Only extra.png is listed; the entry's first file, main.png, gets no chip in the drop
        // box.
        Assert.Equal(["extra.png"], dropBox.FindAll(".mud-chip").Select(c => c.TextContent.Trim()));
    }

    [Fact]
    public async Task An_entrys_drop_box_lists_a_file_uploaded_in_it_once_after_the_stored_ones()
    {
        var model = await ModelWithAStoredExtraFile(Token());
        var form = Page<AddArchiveGroupingComponent>(p => p.Add(c => c.Model, model));
        var box = form.FindComponent<ArchiveEntryCreatorCard>().FindComponent<UploadDropBox>();

        box.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "photo2.png"));
        await Click(() => Button(box, "Upload"));
        // The extra render lets the card's drop box show the files the upload added to the model.
        form.Render();

        // The entry now holds three files: main.png, extra.png and the new photo2.png.
        Assert.Equal(3, model.ArtifactEntries[0].Files.Count);
        // The chips list the stored extra file first and then the new upload once; main.png is
        // again left out.
        Assert.Equal(["extra.png", "photo2.png"], box.FindAll(".mud-chip").Select(c => c.TextContent.Trim()));
    }

    [Fact]
    public async Task Clear_in_an_entrys_drop_box_leaves_the_card_at_its_main_file_for_the_next_publish()
    {
        var model = await ModelWithAStoredExtraFile(Token());
        // The main file is captured so the test can check that Clear leaves exactly this one on
        // the entry.
        var main = model.ArtifactEntries[0].Files[0];
        var form = Page<AddArchiveGroupingComponent>(p => p.Add(c => c.Model, model));
        var box = form.FindComponent<ArchiveEntryCreatorCard>().FindComponent<UploadDropBox>();
        // The file is only staged; Clear is asked for without clicking Upload first.
        box.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "letter2.png"));

        var clearing = Open(() => Button(box, "Clear"));
        await Click(() => Button(_dialogs, "Clear"));
        await clearing;

        // Clear empties the box's chips and leaves the entry with only its main file, dropping
        // extra.png.
        Assert.Empty(box.FindAll(".mud-chip"));
        Assert.Equal([main.Id], model.ArtifactEntries[0].Files.Select(f => f.Id));
        // Publishing afterwards stores the entry with that single file and no cleared ones.
        await Get<ArtifactEntrySharedHelpers>().OnGroupingPublished(model);
        Assert.Equal([main.Id], await Db(c => c.ArtifactGroupings.Where(g => g.Title == model.Title).SelectMany(g => g.ChildArtifactEntries).SelectMany(e => e.Files).Select(f => f.Id).ToListAsync()));
    }

    [Fact]
    public async Task A_drop_box_whose_upload_stores_one_file_and_refuses_another_is_not_complete()
    {
        // The site's folders and file count are copied, so only the size limit differs from the
        // site's settings.
        var options = Get<IOptions<FileUploadOptions>>().Value;
        Services.AddSingleton(Options.Create(new FileUploadOptions
        {
            MaxUploadSizeBytes = Png.Length, UploadFolderPath = options.UploadFolderPath,
            ThumbnailFolderPath = options.ThumbnailFolderPath, MaxFileCount = options.MaxFileCount,
        }));
        var box = Page<UploadDropBox>();
        // The second file is the PNG plus one zero byte, one byte over the limit.
        box.FindComponent<InputFile>().UploadFiles(InputFileContent.CreateFromBinary(Png, "fits.png"), InputFileContent.CreateFromBinary([.. Png, 0], "too-large.png"));

        await Click(() => Button(box, "Upload"));

        // One chip per file in upload order: the stored file is green and the refused one shows a
        // warning colour.
        Assert.Equal([Color.Success, Color.Warning], box.FindComponents<MudChip<string>>().Select(c => c.Instance.Color));
        // A single refused file is enough to leave the box incomplete.
        Assert.False(box.Instance.UploadsComplete);
    }

    [Theory]
    [InlineData("types")]
    [InlineData("locations")]
    [InlineData("tags")]
    [InlineData("names")]
    [InlineData("defects")]
    public async Task Suggestions_contain_the_text_ignoring_case_ten_at_most_and_none_for_empty_text(string box)
    {
        var token = Token();
        var category = await NewCategory();
        var model = Model(category, "Suggestions " + token);
        // Twelve entries, each holding the token and its number in every suggested field.
        model.ArtifactEntries = Enumerable.Range(1, 12).Select(i => new ArtifactEntryValidationModel
        {
            Title = $"Entry {i}", Type = $"{token} type {i}", StorageLocation = $"{token} location {i}",
            Tags = [$"{token} tag {i}"], ListedNames = [$"{token} name {i}"], Defects = [$"{token} defect {i}"],
        }).ToList();
        var helpers = Get<ArtifactEntrySharedHelpers>();
        await helpers.OnGroupingPublished(model);
        // Each case picks the helper behind one suggestion box; the default arm stands for
        // defects.
        Func<string, CancellationToken, Task<IEnumerable<string>>> search = box switch
        {
            "types" => helpers.SearchItemTypes,
            "locations" => helpers.SearchStorageLocation,
            "tags" => helpers.SearchTags,
            "names" => helpers.SearchListedNames,
            _ => helpers.SearchDefects,
        };

        // The upper-cased token matches all 12 values, but at most 10 suggestions come back.
        Assert.Equal(10, (await search(token.ToUpper(), default)).Count());
        // For the tags case, box.TrimEnd('s') gives tag. The text "{token} tag 1" then matches
        // tags 1, 10, 11 and 12, which is four results.
        Assert.Equal(4, (await search($"{token} {box.TrimEnd('s')} 1".ToUpper(), default)).Count());
        // Empty text returns no suggestions.
        Assert.Empty(await search("", default));
    }

    [Fact]
    public async Task Groupings_table_pages_narrows_edits_in_place_and_deletes_the_selected_after_asking()
    {
        var token = Token();
        var category = await NewCategory();
        var helpers = Get<ArtifactEntrySharedHelpers>();
        // Twelve groupings share the token, two more than fit on one page of the table.
        for (int i = 1; i <= 12; i++)
        {
            await helpers.OnGroupingPublished(Model(category, $"{token} grouping {i}", "Entry"));
        }
        // This counts only this test's groupings, by the token at the start of their titles.
        Task<int> CountOfToken() => Db(c => c.ArtifactGroupings.CountAsync(g => g.Title.StartsWith(token)));
        var cut = Page<ArchiveGroupingsTable>();

        var terms = cut.FindComponent<ArchiveSearchBar>().Find("input");
        terms.Input(token);
        await terms.KeyDownAsync(Key.Enter);
        // Ten rows per page make the pager read 1-10 of 12.
        cut.WaitForAssertion(() => Assert.Contains("1-10 of 12", cut.Markup));
        Assert.Equal(10, cut.FindAll("tbody tr").Count);
        var filter = cut.FindComponent<MudSelect<ArchiveSearchFilterType>>();
        // Model gives the entries no tags, so the Tags filter matches nothing and the pager reads
        // 0-0 of 0.
        await cut.InvokeAsync(() => filter.Instance.ValueChanged.InvokeAsync(ArchiveSearchFilterType.Tags));
        await terms.KeyDownAsync(Key.Enter);
        cut.WaitForAssertion(() => Assert.Contains("0-0 of 0", cut.Markup));
        await cut.InvokeAsync(() => filter.Instance.ValueChanged.InvokeAsync(ArchiveSearchFilterType.Title));
        await terms.KeyDownAsync(Key.Enter);
        cut.WaitForAssertion(() => Assert.Equal(10, cut.FindAll("tbody tr").Count));

        // Edit: the first row (lowest id) is grouping 1; OK stores the change on it, no copy.
        var editing = Open(() => cut.FindAll("tbody tr")[0].QuerySelectorAll("button").Last());
        // The edit dialog hosts the same form component, filled from the stored grouping.
        var dialogForm = _dialogs.FindComponent<AddArchiveGroupingComponent>();
        Assert.Equal(($"{token} grouping 1", "1-2"), (dialogForm.Instance.Model.Title, dialogForm.Instance.Model.ArtifactGroupingIdentifier));
        await SetValue<MudTextField<string>, string>(dialogForm, "Grouping Title", $"{token} edited");
        await Click(() => Button(_dialogs, "OK"));
        await editing;
        // Editing leaves the count at 12, so OK updated the grouping in place.
        Assert.Equal(12, await CountOfToken());
        // Grouping 1 no longer exists under its old title. EndsWith(" 1") does not match grouping
        // 11, whose title ends in 11.
        Assert.Equal([$"{token} edited"], await Db(c => c.ArtifactGroupings.Where(g => g.Title.EndsWith(" 1") || g.Title.EndsWith("edited")).Where(g => g.Title.StartsWith(token)).Select(g => g.Title).ToListAsync()));

        // Clicking rows ticks them for deletion, two of them here.
        await Click(() => cut.FindAll("tbody tr")[1]);
        await Click(() => cut.FindAll("tbody tr")[2]);
        var deleting = Open(() => Button(cut, "Delete"));
        Assert.Contains("Are you sure you want to delete 2 groupings?", _dialogs.Markup);
        await Click(() => Button(_dialogs, "Delete"));
        await deleting;
        // The two ticked groupings are deleted, leaving 10.
        Assert.Equal(10, await CountOfToken());

        // The deleted rows are no longer counted as ticked.
        await Click(() => cut.FindAll("tbody tr")[1]);
        deleting = Open(() => Button(cut, "Delete"));
        // The count shows one, the only row ticked since the delete.
        Assert.Contains("Are you sure you want to delete 1 groupings?", _dialogs.Markup);
        // Cancelling stores nothing; awaiting the task still closes the dialog.
        await Click(() => Button(_dialogs, "Cancel"));
        await deleting;
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("category", "A category must be chosen.")]
    [InlineData("title", "The grouping needs a title.")]
    [InlineData("type", "The grouping needs an artifact type.")]
    [InlineData("identifier", "All identifier fields must be filled in.")]
    [InlineData("entries", "The grouping needs at least one archive item.")]
    [InlineData("entry title", "Archive item 1: Every archive item needs a title.")]
    [InlineData("entry location", "Archive item 1: Every archive item needs a storage location.")]
    [InlineData("entry type", "Archive item 1: Every archive item needs an artifact type.")]
    public void The_grouping_model_reports_what_is_missing(string missing, string? message)
    {
        // With nothing removed, Model is valid and validation yields no messages.
        var model = Model(new ArchiveCategory { Name = "C" }, "Title", "Entry");
        switch (missing)
        {
            case "category": model.Category = null!; break;
            case "title": model.Title = null!; break;
            case "type": model.Type = ""; break;
            // Only the second identifier field is blanked.
            case "identifier": model.IdentifierFieldValues[1].Value = ""; break;
            case "entries": model.ArtifactEntries = []; break;
            case "entry title": model.ArtifactEntries[0].Title = ""; break;
            case "entry location": model.ArtifactEntries[0].StorageLocation = ""; break;
            case "entry type": model.ArtifactEntries[0].Type = ""; break;
        }
        var results = new List<ValidationResult>();

        // validateAllProperties checks every property; each case expects exactly one message, with
        // entry messages carrying the entry's number.
        Validator.TryValidateObject(model, new ValidationContext(model), results, validateAllProperties: true);

        Assert.Equal(message is null ? [] : new[] { message }, results.Select(r => r.ErrorMessage));
    }

    [Fact]
    public async Task Publishing_inserts_then_updates_the_same_grouping_through_its_validation_model()
    {
        var category = await NewCategory();
        // Two entries let the update below remove one and check that only the first stays.
        var model = Model(category, "Round trip " + Token(), "One", "Two");
        model.ArtifactEntries[0].Tags = ["river", "bridge"];
        // The date is given in UTC and must come back equal after the round trip through the
        // database.
        model.ArtifactEntries[0].AssociatedDates = [new DateTime(1921, 5, 3, 0, 0, 0, DateTimeKind.Utc)];
        var helpers = Get<ArtifactEntrySharedHelpers>();
        var provider = Get<IArtifactGroupingProvider>();
        // Other tests add groupings too, so the total is read before publishing and compared to it
        // after.
        int before = await provider.GetTotalCount();

        await helpers.OnGroupingPublished(model);
        var id = await Db(c => c.ArtifactGroupings.Where(g => g.Title == model.Title).Select(g => g.Id).SingleAsync());
        // Loading the stored grouping back into a validation model yields the same shape the edit
        // dialog uses.
        var loaded = ArtifactGroupingValidationModel.ToValidationModel((await provider.GetGroupingAsync(id))!);

        Assert.Equal(before + 1, await provider.GetTotalCount());
        // The loaded model keeps the stored id and category, and its identifier reads 1-2 from the
        // values 1 and 2.
        Assert.Equal((id, category.Id, "1-2", model.Type), (loaded.Id, loaded.Category.Id, loaded.ArtifactGroupingIdentifier, loaded.Type));
        Assert.Equal(["One", "Two"], loaded.ArtifactEntries.Select(e => e.Title));
        // The tags are sorted before comparing because the test does not rely on their stored
        // order.
        Assert.Equal(["bridge", "river"], loaded.ArtifactEntries[0].Tags.Order());
        Assert.Equal(model.ArtifactEntries[0].AssociatedDates, loaded.ArtifactEntries[0].AssociatedDates);

        loaded.Title += " edited";
        loaded.ArtifactEntries.RemoveAt(1);
        // The loaded model carries the stored id, so publishing it updates the grouping, and the
        // total stays the same.
        await helpers.OnGroupingPublished(loaded);
        var updated = (await provider.GetGroupingAsync(id))!;
        Assert.Equal(before + 1, await provider.GetTotalCount());
        Assert.Equal(model.Title + " edited", updated.Title);
        Assert.Equal("One", Assert.Single(updated.ChildArtifactEntries).Title);

        // A publish before the model is valid stores nothing.
        loaded.Title = "";
        // An empty title makes the model invalid, and the stored title stays as it was.
        await helpers.OnGroupingPublished(loaded);
        Assert.Equal(model.Title + " edited", (await provider.GetGroupingAsync(id))!.Title);
    }

    [Fact]
    public async Task A_related_artifact_is_found_by_its_identifier_linked_and_loaded_again()
    {
        var token = Token();
        var category = await NewCategory();
        var helpers = Get<ArtifactEntrySharedHelpers>();
        var other = Model(category, "Linked " + token, "Linked entry");
        // The other grouping's first identifier field holds the token, making its identifier
        // {token}-2.
        other.IdentifierFieldValues[0].Value = token;
        await helpers.OnGroupingPublished(other);
        var model = Model(category, "Linking " + token, "Entry");
        var form = Page<AddArchiveGroupingComponent>(p => p.Add(c => c.Model, model));
        var box = form.FindComponent<MudAutocomplete<ArtifactEntry>>();

        // Exactly one entry matches the upper-cased token.
        var found = Assert.Single(await box.Instance.SearchFunc!(token.ToUpper(), default));
        await box.InvokeAsync(() => box.Instance.ValueChanged.InvokeAsync(found));
        // The chosen entry is shown by its grouping's identifier.
        Assert.Equal($"{token}-2", box.Find("input").GetAttribute("value"));
        // Enter adds the chosen entry as a chip.
        await box.InvokeAsync(() => box.Find("input").KeyDownAsync(Key.Enter));
        Assert.Contains(form.FindAll(".mud-chip"), c => c.TextContent == $"{token}-2");

        // The model is published through the helpers; reloading it shows that the link to the
        // found entry was stored.
        await helpers.OnGroupingPublished(model);
        var id = await Db(c => c.ArtifactGroupings.Where(g => g.Title == model.Title).Select(g => g.Id).SingleAsync());
        var loaded = ArtifactGroupingValidationModel.ToValidationModel((await Get<IArtifactGroupingProvider>().GetGroupingAsync(id))!);
        Assert.Equal([found.Id], loaded.ArtifactEntries[0].RelatedArtifacts.Select(a => a.Id));
    }

    /// <summary>A grouping of one entry whose stored files are main.png and extra.png.</summary>
    private async Task<ArtifactGroupingValidationModel> ModelWithAStoredExtraFile(string title)
    {
        // Each call gets a fresh category and uses the given title.
        var model = Model(await NewCategory(), title, "Entry");
        var files = Get<IFileAccessManager>();
        // Both files go through the file manager, so each has a stored row and a file on disk
        // before the form sees them.
        model.ArtifactEntries[0].Files = [await files.UploadFileAsync(new TestFiles.BrowserFile("main.png", Png)), await files.UploadFileAsync(new TestFiles.BrowserFile("extra.png", Png))];
        return model;
    }

    /// <summary>Renders MudBlazor's providers (keeping the dialog host) and then the component.</summary>
    private IRenderedComponent<T> Page<T>(Action<ComponentParameterCollectionBuilder<T>>? parameters = null) where T : IComponent
    {
        Render<MudPopoverProvider>();
        // The providers are rendered first so that dialogs and popovers opened by the component
        // have a host to appear in.
        _dialogs = Render<MudDialogProvider>();
        return Render(parameters ?? (_ => { }));
    }

    /// <summary>
    /// The token is t plus the first eight hex digits of a new GUID, for example t3f9a0c1b. Its
    /// lowercase letters let the upper-cased searches test matching that ignores case.
    /// </summary>
    private static string Token() => "t" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Each query gets its own context from the factory, disposed afterwards, so it reads what the
    /// components have saved and no entity tracked from an earlier query.
    /// </summary>
    private async Task<T> Db<T>(Func<ApplicationDbContext, Task<T>> query)
    {
        await using var context = await Get<IDbContextFactory<ApplicationDbContext>>().CreateDbContextAsync();
        return await query(context);
    }

    /// <summary>
    /// The category's two fields, Box and Folder, match the identifier values that Model sets.
    /// </summary>
    private async Task<ArchiveCategory> NewCategory()
    {
        var category = new ArchiveCategory { Name = "Category " + Token(), FieldNames = ["Box", "Folder"], FieldDescriptions = ["", ""] };
        await Get<IArchiveCategoryProvider>().CreateCategoryAsync(category);
        return category;
    }

    /// <summary>
    /// Every entry gets the same location and type, so a default model is valid; tests blank single
    /// fields to make it fail.
    /// </summary>
    private static ArtifactGroupingValidationModel Model(ArchiveCategory category, string title, params string[] entries) => new()
    {
        Category = category,
        IdentifierFieldValues = [new() { Name = "Box", Value = "1" }, new() { Name = "Folder", Value = "2" }],
        Title = title,
        Type = "Letter",
        ArtifactEntries = entries.Select(e => new ArtifactEntryValidationModel { Title = e, StorageLocation = "Shelf", Type = "Letter" }).ToList(),
    };

    /// <summary>
    /// The first button whose trimmed text equals the given text; First throws if there is none.
    /// </summary>
    private static IElement Button(IRenderedComponent<IComponent> within, string text) =>
        within.FindAll("button").First(b => b.TextContent.Trim() == text);

    /// <summary>
    /// Finds an input by its control's label text and returns the control's input element.
    /// </summary>
    private static IElement Input(IRenderedComponent<IComponent> within, string label) =>
        within.FindAll(".mud-input-control").First(c => c.QuerySelector("label")?.TextContent.Trim() == label).QuerySelector("input")!;

    /// <summary>Raises the ValueChanged the form gave the input with the given label or placeholder.</summary>
    private static Task SetValue<TInput, TValue>(IRenderedComponent<IComponent> within, string label, TValue value) where TInput : MudBaseInput<TValue>
    {
        // Matches the label or, for boxes without one, the placeholder, taking the first match.
        var input = within.FindComponents<TInput>().First(c => c.Instance.Label == label || c.Instance.Placeholder == label);
        return input.InvokeAsync(() => input.Instance.ValueChanged.InvokeAsync(value));
    }

    /// <summary>Finds and clicks on the renderer's thread, so no render comes in between.</summary>
    private Task Click(Func<IElement> element) => _dialogs.InvokeAsync(() => element().ClickAsync(new()));

    /// <summary>Clicks what opens a dialog; the returned task ends once the dialog is answered.</summary>
    private Task Open(Func<IElement> element)
    {
        // The click is not awaited, because its handler waits for the dialog's answer and so does
        // not finish until then.
        var clicked = _dialogs.InvokeAsync(() => element().ClickAsync(new()));
        // Waits up to five seconds for a dialog. A faulted click fails at once with its exception
        // instead of waiting out the time.
        _dialogs.WaitForAssertion(() => { Assert.False(clicked.IsFaulted, clicked.Exception?.ToString()); Assert.NotEmpty(_dialogs.FindAll(".mud-dialog")); }, TimeSpan.FromSeconds(5));
        return clicked;
    }

    /// <summary>
    /// The first button inside the category's list item is the one that asks to delete it.
    /// </summary>
    private Task DeleteCategory(IRenderedComponent<IComponent> cut, string name)
    {
        // The list may still be updating, so the name must show before the item is looked for.
        cut.WaitForAssertion(() => Assert.Contains(name, cut.Markup));
        return Open(() => cut.FindAll(".mud-list-item").Single(i => i.TextContent.Contains(name)).QuerySelector("button")!);
    }
}
