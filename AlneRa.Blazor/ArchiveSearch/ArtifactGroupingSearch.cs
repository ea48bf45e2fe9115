/*
 * Holds the state of one paged search over artifact groupings. Search stores the terms and filter
 * and then loads a page. LoadPageAsync opens a short-lived context, fetches that page and the
 * total count, and derives the page count. Later page changes call LoadPageAsync alone and reuse
 * the stored terms and filter, so Search must run first. ClearResults restores the starting
 * values.
 */
using Microsoft.AspNetCore.Components;
using AlneRa.DataAccess;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using System.Threading.Tasks;
using System;
using Microsoft.AspNetCore.Components.Routing;

namespace AlneRa.Blazor.ArchiveSearch
{
    public class ArtifactGroupingSearch
    {
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

        public ArtifactGroupingSearch(IDbContextFactory<ApplicationDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        /// <summary>
        /// -1 means no search has run yet, as distinct from a search with zero hits.
        /// </summary>
        public int TotalResults { get; set; } = -1;

        public int TotalPages { get; set; } = 1;

        public int PageSize { get; set; } = 10;

        public int CurrentPage { get; set; } = 1;

        public List<ArtifactGrouping> SearchResults { get; set; } = [];

        private ArchiveSearchFilterType _filter { get; set; } = ArchiveSearchFilterType.All;

        private string _terms { get; set; } = "";

        public async Task Search(String Terms, ArchiveSearchFilterType filter, int page = 1) {
            this._terms = Terms;
            this._filter = filter;
            await LoadPageAsync(page);
        }

        public async Task LoadPageAsync(int page) {
            this.CurrentPage = page;

            using (var dbContext = _contextFactory.CreateDbContext())
            {
                var artifactGroups = dbContext.Filter(_filter,_terms, page, PageSize);
                var artifactGroupsCount = dbContext.FilterCount(_filter,_terms);

                SearchResults = await artifactGroups.ToListAsync();
                this.TotalResults = await artifactGroupsCount.SingleAsync();
                // Rounds up: 25 results at PageSize 10 give 2 + 1 = 3 pages, while 0 results give
                // 0 pages rather than the initial 1.
                this.TotalPages = (this.TotalResults / this.PageSize) + (this.TotalResults % this.PageSize > 0 ? 1 : 0);
            }
        }

        public void ClearResults() {
            SearchResults = [];
            TotalResults = -1;
            TotalPages = 1;
            CurrentPage = 1;
        }
    }
}
