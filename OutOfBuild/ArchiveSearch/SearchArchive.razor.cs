/*
 * Search page routed at /search, with optional terms that may end in a page number, as in
 * "cats/3/", which is split off before querying. Each parameter change runs a search on a private
 * ArtifactGroupingSearch with the current filter. The hand-written render tree shows the search
 * bar, a page slider, and either the result groups or a no-results message. A new filter or new
 * terms from the bar start a search again from page 1.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArchiveSearch
{
    [Route("/search")]
    [Route("/search/{SearchTerms}")]
    public partial class SearchArchive : ComponentBase
    {
        /// <summary>
        /// Null on the bare /search route; both OnParametersSetAsync and BuildRenderTree treat null
        /// as empty.
        /// </summary>
        [Parameter]
        public string SearchTerms { get; set; } = null!;

        private ArchiveSearchFilterType SelectedFilterType { get; set; } = ArchiveSearchFilterType.All;

        private ArtifactGroupingSearch _artifactSearch = new();

        protected override async Task OnParametersSetAsync() {
            var searchTerms = this.SearchTerms;
            searchTerms ??= "";
            if (searchTerms.EndsWith("/")) {
                int page = 1;
                // The slash before the page number; the trailing slash is left out of the look-up.
                var slashBeforePage = searchTerms[..^1].LastIndexOf('/');
                if (slashBeforePage+1 < searchTerms.Length) {
                    // Takes the text between that slash and the trailing one: "cats/3/" gives "3".
                    var pageText = searchTerms[(slashBeforePage + 1)..^1];

                    // A non-numeric piece falls back to page 1: "cats/x/" searches "cats" at page
                    // 1.
                    if (!int.TryParse(pageText, out page))
                        page = 1;
                }
                // No slash before the page number, or one at index 0, leaves no terms, so the terms
                // become empty.
                if (slashBeforePage > 0) {
                    searchTerms = searchTerms[..slashBeforePage];
                } else {
                    searchTerms = "";
                }

                await Search(searchTerms, page);
            } else {
                await Search(searchTerms);
            }
        }

        private async Task Search(string searchTerms, int page = 1) {
            Console.WriteLine($"Querying {searchTerms} @ {page}");
            await _artifactSearch.Search(searchTerms, this.SelectedFilterType, page);
        }

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // The callback given to SetLogger prints its first two arguments and drops the third,
            // and it is set again on every render.
            AlneRa.DataAccess.DataContext.SetLogger((a,b,c) => { Console.WriteLine(a+" -"+b); });

            var searchTerms = this.SearchTerms;
            searchTerms ??= "";
            // Drops the trailing page marker ("/3/") so the search bar shows only the terms.
            if (searchTerms.EndsWith("/")) {
                // Math.Max turns a missing earlier slash (-1) into 0, so "3/" shows empty terms,
                // as OnParametersSetAsync reads it.
                searchTerms = searchTerms[..Math.Max(searchTerms[..^1].LastIndexOf('/'), 0)];
            }
            base.BuildRenderTree(builder);

            builder.OpenComponent<ArchiveSearchBar>(15);

            builder.AddComponentParameter(16, "SearchTerms", searchTerms);
            
            // Re-selecting the current filter does nothing; a new one reruns the displayed terms
            // from page 1.
            builder.AddComponentParameter(17, "SelectedFilterChanged", EventCallback.Factory.Create<ArchiveSearchFilterType>(this, async (value) => { 
                if (this.SelectedFilterType!=value) {
                    this.SelectedFilterType = value;
                    await Search(searchTerms);
                }
            }));
            // Unchanged terms do not search again. A callback created with this as receiver
            // re-renders this page when it finishes, so new results appear.
            builder.AddComponentParameter(18, "SearchTermsChanged", EventCallback.Factory.Create<string>(this, async  (terms) => {
                if (terms!=searchTerms) {
                    await Search(terms);
                }
            }));

            builder.CloseComponent();

            if (this._artifactSearch != null) {
                builder.AddMarkupContent(35, "<div class=\"box\">");

                builder.OpenComponent<SearchPageSlider>(40);
                // The slider gets the raw route value, page marker included, unlike the bar.
                builder.AddComponentParameter(41, "SliderEntry", new SearchPageSliderEntry(SearchTerms, this._artifactSearch.CurrentPage, this._artifactSearch.TotalPages));
                builder.CloseComponent();

                builder.AddMarkupContent(50, "</div>");

                // TotalResults is -1 before any search and 0 for no hits, and both cases show the
                // no-results message.
                if (this._artifactSearch.TotalResults > 0) {
                    builder.AddMarkupContent(60, "<div class=\"results\">");
                    foreach (var result in this._artifactSearch.SearchResults) {
                        builder.OpenComponent<AlneRa.Blazor.ArchiveSearch.ArtifactGroup>(125);
                        builder.AddComponentParameter(116, "ArtifactGroup", result);
                        builder.CloseComponent();
                    }
                    builder.AddMarkupContent(176, "</div>");
                } else {
                    builder.AddMarkupContent(28, "<div class=\"no-results\">No results.</div>");
                }
            }
        }
    }
}
