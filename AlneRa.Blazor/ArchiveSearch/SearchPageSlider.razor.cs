using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArchiveSearch
{
    public partial class SearchPageSlider : ComponentBase
    {
        List<ArtifactGrouping> ArtifactGroupings { get; set; } = new List<ArtifactGrouping>();
        [Parameter]
        public required SearchPageSliderEntry SliderEntry { get; set; }

        [Inject]
        IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        /// <summary>
        /// Runs on each parameter change, so a different slider entry reloads its groupings.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            // Only load if the entry has tags to filter by
            if (SliderEntry.FilterTags == null || !SliderEntry.FilterTags.Any())
            {
                // No tags would otherwise match every grouping, since a count of zero always
                // equals zero.
                ArtifactGroupings = new List<ArtifactGrouping>();
                return;
            }

            await using var context = await ContextFactory.CreateDbContextAsync();

            // Get the IDs of the tags assigned to this slider entry
            var requiredTagIds = SliderEntry.FilterTags.Select(t => t.Id).ToList();
            // A child entry qualifies only if it carries every tag; duplicate tag IDs on the
            // slider entry would raise this count so that no entry can match.
            int requiredTagCount = requiredTagIds.Count;

            // Query ArtifactGroupings where at least one child entry has all the required tags
            ArtifactGroupings = await context.ArtifactGroupings
                .Include(g => g.ChildArtifactEntries)
                    .ThenInclude(e => e.Tags)
                .Include(g => g.ChildArtifactEntries)
                    .ThenInclude(e => e.Files)
                .Where(grouping => grouping.ChildArtifactEntries
                    .Any(entry =>
                        entry.Tags.Count(tag => requiredTagIds.Contains(tag.Id)) == requiredTagCount
                    )
                )
                .AsSplitQuery()
                .ToListAsync();
            StateHasChanged();
        }
    }
}
