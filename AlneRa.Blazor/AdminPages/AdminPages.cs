/*
 * Lets an administrator manage the sliders shown on the search page before any search: each slider
 * is a SearchPageSliderEntry with a title, a description and a set of ArtifactEntryTag filters.
 * The page reloads every slider with its tags whenever parameters are set, then renders a form
 * above one card per slider. Pressing Enter in the tag box turns the typed name into a tag, either
 * an existing one or a new unsaved one. It adds the name as a chip and the entity to a parallel
 * list that Add Slider saves. Every database step opens its own short-lived context from the
 * injected factory, and a second page only hosts the users table.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;
using System;
using System.Collections.Generic;     
using System.Linq;
using System.Threading;
using System.Threading.Tasks;


namespace AlneRa.Blazor.AdminPages
{
    /// <summary>
    /// Routed component reachable only by users in the Admin role, rendered inside the admin
    /// control panel layout.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(AdminControlPanelLayout))]
    [Route("/admin/searchpage")]
    public class SearchPageSettings : ComponentBase
    {
        [Inject]
        ISnackbar Snackbar { get; set; } = null!;

        [Inject]
        IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        [Inject]
        ArtifactEntrySharedHelpers Helpers { get; set; } = null!;

        /// <summary>
        /// Used here only in the help text, so with the default the text reads "The first 10
        /// artifact with the listed tags".
        /// </summary>
        [Parameter]
        public int ArtifactsPerSlider { get; set; } = 10;

        /// <summary>
        /// Replaced wholesale by LoadSliders and shrunk in place by OnDeleteSliderClicked; each
        /// element is rendered as one card.
        /// </summary>
        public List<SearchPageSliderEntry> SliderEntries { get; set; } = new List<SearchPageSliderEntry>();

        string _tagsInputValue { get; set; } = "";
        List<string> _selectedTagStrings { get; set; } = new List<string>();
        List<ArtifactEntryTag> _selectedTags { get; set; } = new List<ArtifactEntryTag>();
        string _titleInputValue { get; set; } = "";
        string _descriptionInputValue { get; set; } = "";
        /// <summary>
        /// Filled by the reference capture when the chip container renders, so it is null before
        /// the first render; the Enter handler relies on it being set by then.
        /// </summary>
        ChipContainer<string>? _tagsChipContainer { get; set; } = null;
        /// <summary>
        /// Likewise set by the reference capture in RenderTagsInput and used by the reset action to
        /// empty the box after a chip is added.
        /// </summary>
        MudAutocomplete<string>? _tagsBox { get; set; } = null;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // Sequence numbers are fixed literals so Blazor's diff can match frames between
            // renders; they must stay constant per call site.
            builder.OpenComponent<MudText>(0);
            builder.AddComponentParameter(1, "Typo", Typo.h6);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(3, "Search Page Featured Sliders");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudDivider>(4);
            builder.CloseComponent();

            builder.OpenComponent<MudText>(5);
            builder.AddComponentParameter(6, "Typo", Typo.subtitle1);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
            {
                content.AddContent(8, "Controls what artifacts are shown on the search page before a search happens. This is controlled via selecting tags. The first ");
                content.AddContent(9, ArtifactsPerSlider);
                content.AddContent(10, " artifact with the listed tags will be shown in the slider. Only tags belonging to valid archive entries can be used. Entries must have all of the listed tags to be included in the slider.");
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(11);
            builder.AddComponentParameter(12, "Placeholder", "Title");
            builder.AddComponentParameter(13, "Text", _titleInputValue);
            builder.AddComponentParameter(14, "TextChanged", EventCallback.Factory.Create<string>(this, value => _titleInputValue = value));
            builder.CloseComponent();

            builder.OpenComponent<MudTextField<string>>(15);
            builder.AddComponentParameter(16, "Placeholder", "Description");
            builder.AddComponentParameter(17, "Text", _descriptionInputValue);
            builder.AddComponentParameter(18, "TextChanged", EventCallback.Factory.Create<string>(this, value => _descriptionInputValue = value));
            builder.CloseComponent();

            builder.OpenComponent<MudGrid>(19);
            builder.AddComponentParameter(20, "Justify", Justify.Center);
            builder.AddComponentParameter(21, "Class", "mt-4");
            builder.AddAttribute(22, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(23);
                grid.AddAttribute(24, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<ChipContainer<string>>(25);
                    // Keeps _selectedTags in step when the user deletes a chip, since the
                    // container only manages the name list.
                    item.AddComponentParameter(26, "ItemRemoved", EventCallback.Factory.Create<string>(this, OnTagRemoved));
                    item.AddComponentParameter(27, "Items", _selectedTagStrings);
                    // Two-way binding so the chip names survive re-renders; OnAddSlider clears
                    // this list after a save.
                    item.AddComponentParameter(28, "ItemsChanged", EventCallback.Factory.Create<List<string>>(this, value => _selectedTagStrings = value));
                    // The container's own argument is ignored; the method group RenderTagsInput
                    // already matches RenderFragment, so the autocomplete is rendered as the
                    // container's input slot.
                    item.AddAttribute(29, "InputContent", (RenderFragment<ChipContainer<string>>)(container => RenderTagsInput));
                    item.AddComponentReferenceCapture(30, component => _tagsChipContainer = (ChipContainer<string>)component);
                    item.CloseComponent();
                }));
                grid.CloseComponent();

                grid.OpenComponent<MudItem>(31);
                grid.AddAttribute(32, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudButton>(33);
                    item.AddComponentParameter(34, "Variant", Variant.Filled);
                    item.AddComponentParameter(35, "Color", Color.Primary);
                    item.AddComponentParameter(36, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnAddSlider));
                    item.AddAttribute(37, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(38, "Add Slider");
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();

            // Each slider reuses sequence numbers 39 to 65, which is how Blazor expects repeated
            // content in a loop to be numbered.
            foreach (var entry in SliderEntries)
            {
                builder.OpenComponent<MudPaper>(39);
                builder.AddComponentParameter(40, "Class", "pa-4 ma-2 rounded");
                builder.AddComponentParameter(41, "Elevation", 3);
                builder.AddAttribute(42, "ChildContent", (RenderFragment)(paper =>
                {
                    paper.OpenComponent<MudButton>(43);
                    paper.AddComponentParameter(44, "StartIcon", Icons.Material.Filled.Delete);
                    paper.AddComponentParameter(45, "Color", Color.Error);
                    // The foreach variable is fresh per iteration, so each Delete button captures
                    // and deletes its own entry.
                    paper.AddComponentParameter(46, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnDeleteSliderClicked(entry)));
                    paper.AddAttribute(47, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(48, "Delete");
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(49);
                    paper.AddComponentParameter(50, "Typo", Typo.h6);
                    paper.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(52, "Title: ");
                        content.AddContent(53, entry.Title);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(54);
                    paper.AddComponentParameter(55, "Typo", Typo.h6);
                    paper.AddAttribute(56, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(57, "Description: ");
                        content.AddContent(58, entry.Description);
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<MudText>(59);
                    paper.AddComponentParameter(60, "Typo", Typo.h6);
                    paper.AddAttribute(61, "ChildContent", (RenderFragment)(content =>
                    {
                        content.AddContent(62, "Tags:");
                    }));
                    paper.CloseComponent();

                    paper.OpenComponent<ChipContainer<ArtifactEntryTag>>(63);
                    paper.AddComponentParameter(64, "Items", entry.FilterTags);
                    // Read-only display of the saved tags; chips cannot be removed here.
                    paper.AddComponentParameter(65, "DeleteEnabled", false);
                    paper.CloseComponent();
                }));
                builder.CloseComponent();
            }
        }

        private void RenderTagsInput(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudAutocomplete<string>>(0);
            // Suggestions come from the shared helper, which receives the typed text and a
            // cancellation token per search.
            builder.AddComponentParameter(1, "SearchFunc", new Func<string, CancellationToken, Task<IEnumerable<string>>>(Helpers.SearchTags));
            // The reset action clears the autocomplete only after the chip has been added. Enter is
            // taken on key up, after the change event the browser sends with it, and the reset empties
            // the box itself, as a focused box does not take a new bound value.
            builder.AddComponentParameter(2, "OnKeyUp", EventCallback.Factory.Create<KeyboardEventArgs>(this, ev => HandleChipContainerEnter(ev, _tagsChipContainer!, _tagsInputValue, () => _tagsBox!.SelectOptionAsync(string.Empty))));
            // With value coercion the typed text becomes the bound value even when no suggestion
            // is picked, so a name that is not in the list still reaches _tagsInputValue.
            builder.AddComponentParameter(3, "CoerceValue", true);
            builder.AddComponentParameter(4, "Placeholder", "Add Tags...");
            builder.AddComponentParameter(5, "ShowProgressIndicator", true);
            builder.AddComponentParameter(6, "CoerceText", true);
            builder.AddComponentParameter(7, "Value", _tagsInputValue);
            builder.AddComponentParameter(8, "ValueChanged", EventCallback.Factory.Create<string>(this, value => _tagsInputValue = value));
            builder.AddComponentReferenceCapture(9, box => _tagsBox = (MudAutocomplete<string>)box);
            builder.CloseComponent();
        }

        private async Task LoadSliders()
        {
            // The list is eagerly loaded with its tags in one query, so FilterTags is already
            // filled when the context is disposed at the end of the method.
            using var context = await ContextFactory.CreateDbContextAsync();
            SliderEntries = await context.SearchPageSliderEntries
                .Include(se => se.FilterTags)
                .ToListAsync();
        }

        /// <summary>
        /// Runs on first load and on every later parameter change, each time reading the slider
        /// list again from the database.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            await LoadSliders();
        }

        public async Task HandleChipContainerEnter<Type>(KeyboardEventArgs args, ChipContainer<Type> container, Type value, Action resetInputAction)
        {
            // Any other key is ignored, so typing does not touch the database; only Enter resolves
            // and adds a tag.
            if (args.Key == "Enter")
            {
                using var context = await ContextFactory.CreateDbContextAsync();
                // Matches on the exact name and takes the first hit, so typing "bronze" reuses the
                // stored "bronze" tag with its real Id.
                var tagToAdd = await context.ArtifactEntryTags
                    .Where(tag => tag.Name == _tagsInputValue)
                    .FirstOrDefaultAsync();
                // A name not yet in the database gets a new entity whose Id stays 0, which
                // OnAddSlider treats as new and inserts instead of attaching.
                if (tagToAdd == null)
                    tagToAdd = new ArtifactEntryTag() { Name = _tagsInputValue };
                // _selectedTags holds the entities and the chip container holds their names. The
                // two lists must stay in step, because OnTagRemoved matches them by name, so the
                // tag is kept only when the container took its chip (it skips blanks and duplicates).
                int chipCount = container.Items.Count;
                await container.AddItem(value);
                if (container.Items.Count > chipCount)
                    _selectedTags.Add(tagToAdd);
                resetInputAction?.Invoke();

                // Re-renders so the new chip and the cleared input show at once.
                StateHasChanged();
            }

        }
        /// <summary>
        /// Saves the form as a new slider; the title and at least one tag are required, while the
        /// description may be empty.
        /// </summary>
        async Task OnAddSlider(MouseEventArgs args)
        {
            // Validation
            if (string.IsNullOrEmpty(_titleInputValue))
            {
                Snackbar.Add("A slider title is required.", Severity.Error);
                return;
            }

            if (!_selectedTags.Any())
            {
                Snackbar.Add("At least one tag is required", Severity.Error);
                return;
            }
            // A fresh context tracks nothing, so the reused tag entities must be introduced to it
            // explicitly before the slider is added.
            using var context = await ContextFactory.CreateDbContextAsync();
            // TAGS ARE ALREADY IN THE DATABASE, WE ONLY NEED TO ATTACH
            foreach (var tag in _selectedTags.Where(t => t.Id != 0))
            {
                // Attaching marks tags with a real Id as unchanged; without it, Add on the slider
                // would mark every reachable tag as Added and try to insert existing rows again.
                // Tags with Id 0 are left untracked so Add inserts them.
                context.ArtifactEntryTags.Attach(tag);
            }

            context.SearchPageSliderEntries.Add(new SearchPageSliderEntry()
            {
                Title = _titleInputValue,
                Description = _descriptionInputValue,
                FilterTags = _selectedTags
            });
            
            // Writes the slider, any new tags and the join rows in one save.
            await context.SaveChangesAsync();
            Snackbar.Add("Added slider", Severity.Success);
            // The form is reset only after a successful save, so a failed save leaves the user's
            // input in place.
            _selectedTags.Clear();
            _selectedTagStrings.Clear();
            _titleInputValue = "";
            _descriptionInputValue = "";

            // Reloading picks up the new entry with its database Id, which the delete handler
            // needs to find it later.
            await LoadSliders();
            StateHasChanged();
        }

        /// <summary>
        /// Called after the chip container drops a name; exactly one entity with that name must
        /// come out of _selectedTags, and zero or several matches throw ArgumentException.
        /// </summary>
        private void OnTagRemoved(string tagString)
        {
            int numRemoved = _selectedTags.RemoveAll(t => t.Name == tagString);
            if (numRemoved != 1)
            {
                throw new ArgumentException("Did not remove 1 element from the list of tags");
            }
        }

        /// <summary>
        /// The entry came from an earlier, disposed context, so it is looked up again by Id in a
        /// new context before it can be removed.
        /// </summary>
        private async Task OnDeleteSliderClicked(SearchPageSliderEntry entry)
        {
            using var context = await ContextFactory.CreateDbContextAsync();

            var entryToRemove = await context.SearchPageSliderEntries.Where(en => en.Id == entry.Id)
                .FirstOrDefaultAsync();

            if (entryToRemove == null) {
                throw new ArgumentException("The entry to remove was null and not in the database");
            }

            // Removes by reference from the rendered list, which holds the same instance the
            // button captured, so the card disappears on the next render.
            SliderEntries.Remove(entry);
            context.SearchPageSliderEntries.Remove(entryToRemove);
            await context.SaveChangesAsync();
            StateHasChanged();
        }
    }
    /// <summary>
    /// Admin-only routed page under the same layout whose content is entirely the UsersTable
    /// component.
    /// </summary>
    [Authorize(Roles = "Admin")]
    [Layout(typeof(AdminControlPanelLayout))]
    [Route("/admin/userstable")]
    public class UserManagementPage : ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<UsersTable>(0);
            builder.CloseComponent();
        }
    }
}

namespace AlneRa.Blazor.AdminPages.MyFeature.Pages
{
    public class Page1Model : PageModel
    {
        public void OnGet()
        {
        }
    }
}
