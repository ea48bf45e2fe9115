/*
 * Drives the archive search page. A non-blank search term, from the route parameter or a submitted
 * search, becomes a predicate over one ArtifactGrouping search vector chosen by _selectedFilter.
 * PerformSearchAsync stores that predicate, counts the matches and loads page one, and
 * LoadPageAsync reuses the stored predicate for later pages. Each database step opens its own
 * short-lived context from the factory. Clearing resets the counters and list and returns the
 * route to /search.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using Microsoft.EntityFrameworkCore.Query;

namespace AlneRa.Blazor.ArchiveSearch
{
    public partial class SearchArchive
    {
        /// <summary>
        /// Rows per page, used both for the page count and for the Skip/Take offsets.
        /// </summary>
        const int PageSize = 20;
        [Parameter]
        public string SearchTerms { get; set; } = "";

        ArchiveSearchFilterType _selectedFilter = ArchiveSearchFilterType.All;
        List<ArtifactGrouping> _artifactGroupings { get; set; } = new List<ArtifactGrouping>();
        int _currentPage { get; set; } = 1;
        int _totalPages { get; set; } = 0;
        int _totalResults { get; set; } = 0;
        List<SearchPageSliderEntry> _sliderEntries { get; set; } = new List<SearchPageSliderEntry>();

        [Inject]
        NavigationManager NavigationManager { get; set; } = null!;
        [Inject]
        ILogger<SearchArchive> Logger { get; set; } = null!;
        [Inject]
        IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

        // Stored between paginated calls
        System.Linq.Expressions.Expression<Func<ArtifactGrouping, bool>>? _currentFilterPredicate;

        /// <summary>
        /// Runs on every parameter change. A search happens only when SearchTerms is non-blank, but
        /// the slider entries and their FilterTags are reloaded every time.
        /// </summary>
        protected override async Task OnParametersSetAsync()
		{
			if (!string.IsNullOrWhiteSpace(SearchTerms))
            {
                await PerformSearchAsync();
            }
            // Each operation gets its own context, disposed when the method ends, because a
            // DbContext must not be shared across concurrent async work.
            await using var context = await ContextFactory.CreateDbContextAsync();
            _sliderEntries = await context.SearchPageSliderEntries
                .Include(e => e.FilterTags)
                .ToListAsync();
        }

        private async Task OnSearchSubmittedAsync(string searchTerms)
        {
            // A blank submission clears the results instead of searching; OnClearResults ignores
            // its argument, so null is passed.
            if (string.IsNullOrWhiteSpace(searchTerms))
            {
                OnClearResults(null);
                return;
            }

            SearchTerms = searchTerms;

            // Escaping keeps characters such as '/' or '?' inside the route segment, and replace:
            // true swaps the current history entry instead of adding one.
            NavigationManager.NavigateTo(
                "/search/" + Uri.EscapeDataString(SearchTerms),
                forceLoad: false,
                replace: true);

            await PerformSearchAsync();
        }

        private async Task PerformSearchAsync()
        {
            // Any value without its own case, including All, searches the combined vector.
            switch (_selectedFilter)
            {
                case ArchiveSearchFilterType.Tags:
                    // The lambda reads SearchTerms when each query runs, not when the predicate is
                    // built.
                    _currentFilterPredicate = x => x.TagsSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.Title:
                    _currentFilterPredicate = x => x.TitleSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.Description:
                    _currentFilterPredicate = x => x.DescriptionSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.Defects:
                    _currentFilterPredicate = x => x.DefectsSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.Filenames:
                    _currentFilterPredicate = x => x.FilenamesSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.ArtifactTranscriptions:
                    _currentFilterPredicate = x => x.FileContentSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.ListedNames:
                    _currentFilterPredicate = x => x.ListedNamesSearchVector.Matches(SearchTerms);
                    break;
                case ArchiveSearchFilterType.All:
                default:
                    _currentFilterPredicate = x => x.AllSearchVector.Matches(SearchTerms);
                    break;
            }
            await using var context = await ContextFactory.CreateDbContextAsync();
            // Counting uses the same predicate as the page query, so the total agrees with the
            // rows that get listed.
            _totalResults = await context.ArtifactGroupings.Where(_currentFilterPredicate).CountAsync();
            // Example: 45 results gives 45 / 20.0 = 2.25, rounded up to 3 pages; 0 results gives 0
            // pages.
            _totalPages = (int)Math.Ceiling(_totalResults / (double)PageSize);
            await LoadPageAsync(1);
        }

        private async Task OnPageChangedAsync(int page)
        {
            await LoadPageAsync(page);
        }

        private async Task LoadPageAsync(int page)
        {
            // The page number is stored even when no predicate exists yet, and then the load is
            // skipped.
            _currentPage = page;
            if (_currentFilterPredicate == null)
            {
                return;
            }

            await using var context = await ContextFactory.CreateDbContextAsync();
            // Ordering by Id keeps rows in a stable order, so pages neither overlap nor miss rows.
            // Page 3 skips (3 - 1) * 20 = 40 rows and takes the next 20.
            _artifactGroupings = await context.ArtifactGroupings
                .Where(_currentFilterPredicate)
                .Include(x => x.ChildArtifactEntries)
                .ThenInclude(x => x.Files)
                .OrderBy(x => x.Id)
                .Skip((_currentPage - 1) * PageSize).Take(PageSize).ToListAsync();
            // Requests a re-render so the newly loaded page of results is shown.
            StateHasChanged();
        }

        private void OnClearResults(MouseEventArgs args)
        {
            // Resets the counters, list and term so no search is shown, then sets the route to
            // /search without adding a history entry.
            _totalResults = 0;
            _artifactGroupings.Clear();
            _currentPage = 1;
            _totalPages = 0;
            SearchTerms = "";
            NavigationManager.NavigateTo(
                "/search",
                forceLoad: false,
                replace: true);
            StateHasChanged();
        }
    }
}
