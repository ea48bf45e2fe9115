/*
 * Displays one titled, horizontally scrolling row of artifact groupings chosen by tag. Each time
 * parameters are set, OnParametersSetAsync loads the groupings that have a child entry carrying
 * every tag in SliderEntry.FilterTags and stores them in ArtifactGroupings. BuildRenderTree then
 * draws a card with the title, the optional description and one result card per stored grouping.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using AlneRa.Blazor.ArtifactGroupingDisplay;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArchiveDisplay
{
    public class SearchPageSlider : ComponentBase
    {
        [Parameter]
        public required SearchPageSliderEntry SliderEntry { get; set; }

        /// <summary>
        /// Starts empty, so a render that happens before the query finishes shows only the title
        /// and description.
        /// </summary>
        private List<ArtifactGrouping> ArtifactGroupings { get; set; } = [];

        [Inject]
        private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudPaper>(0);
            builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
            builder.AddComponentParameter(2, "Elevation", 3);
            // The row scrolls sideways here because the inner stack does not wrap and each card
            // keeps a minimum width.
            builder.AddComponentParameter(3, "Style", "overflow-x:auto");
            builder.AddAttribute(4, "ChildContent", (RenderFragment)(paperContent =>
            {
                paperContent.OpenComponent<MudText>(5);
                paperContent.AddComponentParameter(6, "Typo", Typo.h6);
                paperContent.AddAttribute(7, "ChildContent", (RenderFragment)(titleContent =>
                {
                    titleContent.AddContent(8, SliderEntry.Title);
                }));
                paperContent.CloseComponent();

                paperContent.OpenComponent<MudDivider>(10);
                paperContent.CloseComponent();

                // A null or empty description adds no text component at all.
                if (!string.IsNullOrEmpty(SliderEntry.Description))
                {
                    paperContent.OpenComponent<MudText>(11);
                    paperContent.AddComponentParameter(12, "Typo", Typo.button);
                    paperContent.AddAttribute(13, "ChildContent", (RenderFragment)(descriptionContent =>
                    {
                        descriptionContent.AddContent(14, SliderEntry.Description);
                    }));
                    paperContent.CloseComponent();
                }

                paperContent.OpenComponent<MudStack>(15);
                paperContent.AddComponentParameter(16, "Row", true);
                paperContent.AddComponentParameter(17, "Spacing", 4);
                paperContent.AddComponentParameter(18, "Style", "flex-wrap: nowrap;");
                paperContent.AddAttribute(19, "ChildContent", (RenderFragment)(stackContent =>
                {
                    foreach (ArtifactGrouping grouping in ArtifactGroupings)
                    {
                        // The wrapper div keeps each card at least 300px wide instead of letting
                        // the row shrink it.
                        stackContent.OpenElement(20, "div");
                        stackContent.AddAttribute(21, "style", "min-width: 300px;");
                        stackContent.OpenComponent<ArtifactGroupingSearchResult>(22);
                        stackContent.AddComponentParameter(23, "ArtifactGrouping", grouping);
                        stackContent.AddComponentParameter(24, "Height", 300);
                        stackContent.CloseComponent();
                        stackContent.CloseElement();
                    }
                }));
                paperContent.CloseComponent();
            }));
            builder.CloseComponent();
        }

        protected override async Task OnParametersSetAsync()
        {
            // A context is created on each call and disposed when the method returns, including
            // the early return below.
            await using ApplicationDbContext context = await ContextFactory.CreateDbContextAsync();

            // Without filter tags, no query runs and the row stays empty.
            if (SliderEntry.FilterTags == null || !SliderEntry.FilterTags.Any())
            {
                ArtifactGroupings = [];
                return;
            }

            // The query below compares this count with how many of an entry's tags match these
            // ids.
            var requiredTagIds = SliderEntry.FilterTags.Select(t => t.Id).ToList();
            var requiredTagCount = requiredTagIds.Count;

            // A grouping matches when at least one child entry holds all required tags. For
            // required ids {3, 7}, an entry tagged {3, 5, 7} matches two ids, equal to the count
            // of 2, so its grouping is kept. A grouping whose entries are tagged {3} and {7}
            // separately is not kept. AsSplitQuery loads the two included collections in separate
            // SQL queries rather than one joined result.
            ArtifactGroupings = await context.ArtifactGroupings
                .Include(g => g.ChildArtifactEntries)
                    .ThenInclude(e => e.Tags)
                .Include(g => g.ChildArtifactEntries)
                    .ThenInclude(e => e.Files)
                .Where(grouping =>
                    grouping.ChildArtifactEntries.Any(entry =>
                        entry.Tags.Count(tag => requiredTagIds.Contains(tag.Id)) == requiredTagCount
                    )
                ).AsSplitQuery()
                .ToListAsync();


            // Requests a re-render with the newly loaded groupings.
            StateHasChanged();
        }
    }
}
