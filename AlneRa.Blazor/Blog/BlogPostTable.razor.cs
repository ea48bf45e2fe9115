using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.Blog;

public partial class BlogPostTable
{
    public MudDataGrid<BlogPostRowElement> DataGrid { get; set; } = null!;

    private BlogPostRowElementComparer _comparer = new BlogPostRowElementComparer();

    // A hashset is required to allow for SelectedItemsChanged to trigger, otherwise you would have to control state per-row
    private HashSet<BlogPostRowElement> _selectedItems = new HashSet<BlogPostRowElement>();
    private string _searchString { get; set; } = "";

    private BlogPostSearchBar _searchBar { get; set; } = null!;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private ISnackbar Snackbar { get; set; } = null!;

    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;

    [Inject]
    private BlogPostSearch SearchProvider { get; set; } = null!;

    [Inject]
    private IArtifactGroupingProvider GroupingProvider { get; set; } = null!;

    /// <summary>
    /// We need this for dialogs to work.
    /// </summary>
    [Inject]
    private IDialogService DialogService { get; set; } = null!;

    protected override async Task OnInitializedAsync()
    {
        // Have to invoke this so we can refresh parent component binds
        await base.OnInitializedAsync();
        StateHasChanged();
    }

    private async Task OnDeleteClicked(MouseEventArgs args)
    {
        // This is the grid's live selection, read after the dialog closes, so the count shown and
        // the rows deleted come from the same set.
        var selected = DataGrid.SelectedItems;
        var confirmed = await DialogService.ShowMessageBox(new MessageBoxOptions
        {
            Message = $"Are you sure you want to delete {selected.Count} posts?",
            Title = "Delete Posts?",
            CancelText = "Cancel",
            YesText = "Delete"
        });

        // A closed or cancelled dialog returns null or false, and nothing is deleted.
        if (confirmed ?? false)
        {
            using var context = await ContextFactory.CreateDbContextAsync();

            // We can delete each selected post by simple searching for it by id
            foreach (var post in selected)
            {
                // One delete statement per row; an id already gone deletes zero rows without
                // error.
                await context.BlogPosts.Where(p => p.Id == post.Id)
                    .ExecuteDeleteAsync();
            }

            // The deleted rows are no longer ticked, so the next prompt counts only new ticks.
            ClearSelected();
        }

        // And finally we need to refresh the table to account for the deleted rows
        await DataGrid.ReloadServerData();

        // We have to call separately here because reload does not count as a state change
        StateHasChanged();
    }

    private async Task<GridData<BlogPostRowElement>> ServerReload(GridState<BlogPostRowElement> state)
    {
        using var context = await ContextFactory.CreateDbContextAsync();
        // Get total count for pagination
        int totalItems = await context.BlogPosts.CountAsync();

        // Must be set before Search so the provider pages with the grid's page size.
        SearchProvider.PageSize = state.PageSize;
        // Get paginated data
        IEnumerable<BlogPost> blogPosts;

        // First, determine if we need to search
        // If not just get the unfiltered set (lazy loading with modifications)
        if (string.IsNullOrEmpty(_searchString))
        {
            // Skip uses a zero-based page, so page 2 with size 10 skips 20 rows; no OrderBy is
            // applied, so row order across pages is left to the database.
            blogPosts = await context.BlogPosts.Skip(state.Page * state.PageSize)
                                                .Take(state.PageSize)
                                                .ToListAsync();
        }
        else
        {
            // Otherwise, we spin up our search endpoint and pass the search term and state pagination info along
            await SearchProvider.Search(_searchString, _searchBar.SelectedFilter, state.Page + 1);
            blogPosts = SearchProvider.SearchResults;
            // The pager counts the matches, not all posts.
            totalItems = SearchProvider.TotalResults;
        }

        // We create our data grid from the searchable view
        var pagedItems = blogPosts.Select<BlogPost, BlogPostRowElement>((post) => new BlogPostRowElement
        {
            Id = post.Id,
            Title = post.Title,
            CreationTime = post.CreationTime,
            ModifiedTime = post.ModifiedTime
        });

        // GridData will handle pagination in the view
        return new GridData<BlogPostRowElement>
        {
            TotalItems = totalItems,
            Items = pagedItems
        };
    }

    private async Task OnSearchTermsChanged(string terms)
    {
        // The next reload reads this field, so it must be set before the reload call.
        _searchString = terms;
        await DataGrid.ReloadServerData();
    }

    /// <summary>
    /// Uses the data grid's selected rows to load the equivalent BlogPosts from the database, skipping any that no longer exist
    /// </summary>
    /// <returns></returns>
    public async Task<List<BlogPost>> SelectedItems()
    {
        List<BlogPost> selectedPosts = new List<BlogPost>();
        foreach (var row in DataGrid.SelectedItems)
        {
            // A fresh context per row, so each lookup sees current database state.
            using var context = await ContextFactory.CreateDbContextAsync();

            // Check if the post still exists
            var post = await context.BlogPosts.Where(p => p.Id == row.Id).FirstOrDefaultAsync();

            // Missing posts are reported and skipped, so the result can be shorter than the
            // selection.
            if (post is null)
            {
                // This should not be expected, but handle it gracefully in the event it happens
                Snackbar.Add($"Post with id {row.Id} no longer exists in the database.", MudBlazor.Severity.Error);
                continue;
            }
            else
            {
                selectedPosts.Add(post);
            }
        }
        return selectedPosts;
    }

    public Task SetSelectedItemsAsync(IEnumerable<BlogPost> postsToSelect)
    {
        var items = postsToSelect.Select<BlogPost, BlogPostRowElement>((post) => new BlogPostRowElement
        {
            Id = post.Id,
            Title = post.Title,
            CreationTime = post.CreationTime,
            ModifiedTime = post.ModifiedTime
        });

        // Built with the id comparer so rows from new queries match selected rows by id, not
        // reference.
        _selectedItems = new HashSet<BlogPostRowElement>(items, _comparer);

        StateHasChanged();

        return Task.CompletedTask;
    }

    public void ClearSelected()
    {
        // Unlike SetSelectedItemsAsync this uses default equality and triggers no re-render.
        _selectedItems = new HashSet<BlogPostRowElement>();
    }

    /// <summary>
    /// Comparer for BlogPostRowElements- rows are equal when their ids match
    /// </summary>
    public class BlogPostRowElementComparer : IEqualityComparer<BlogPostRowElement>
    {
        public bool Equals(BlogPostRowElement x, BlogPostRowElement y)
        {
            if (ReferenceEquals(x, y))
                return true;

            if (x == null || y == null)
                return false;

            return x.Id == y.Id;
        }

        /// <summary>
        /// Hashes only the id to stay consistent with Equals.
        /// </summary>
        public int GetHashCode(BlogPostRowElement obj)
        {
            return obj.Id.GetHashCode();
        }
    }
}
