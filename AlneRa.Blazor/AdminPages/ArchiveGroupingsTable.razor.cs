/*
 * Renders an admin table of artifact groupings: a search bar, a filter selector, and a
 * multi-select MudDataGrid that fetches each page through ServerReload. New search terms are
 * stored and the grid is asked to reload. ServerReload then either pages through all groupings
 * from the grouping provider or runs the search provider with the selected filter, and maps each
 * grouping to a row element. Rows are matched by Id through the nested comparer. The toolbar's
 * Delete button removes the ticked rows after a confirmation, and each row's Edit button opens an
 * edit dialog whose accepted result is published through the shared helpers before the grid
 * reloads.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.ArchiveSearch;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages;

public class ArchiveGroupingsTable : ComponentBase
{
    #region Public Properties
    /// <summary>
    /// Filled by SetGroupingRows during initialization with the first page of 25 groupings; the
    /// grid itself gets its rows from ServerReload.
    /// </summary>
    public List<ArtifactGroupingRowElement> ArtifactGroupingRows { get; set; } = new();
    /// <summary>
    /// Assigned by the reference capture in BuildRenderTree, so it is null until the first render;
    /// every use marks it with the null-forgiving operator.
    /// </summary>
    public MudDataGrid<ArtifactGroupingRowElement>? DataGrid { get; set; } = null!;
    #endregion

    #region Private Properties
    /// <summary>
    /// Shared by the grid and the selection sets built in ClearSelected and SetSelectedItemsAsync,
    /// so all of them treat two rows with the same Id as the same row.
    /// </summary>
    private ArtifactGroupingRowElementComparer _comparer = new();
    /// <summary>
    /// Empty means plain paging in ServerReload; any other value switches it to the search
    /// provider. Only OnSearchTermsChanged sets it.
    /// </summary>
    private string _searchString { get; set; } = "";
    private ArchiveSearchBar _searchBar { get; set; } = null!;
    /// <summary>
    /// Passed to the grid as SelectedItems and replaced whenever the grid raises
    /// SelectedItemsChanged; ClearSelected and SetSelectedItemsAsync also replace it with sets that
    /// compare by Id.
    /// </summary>
    private HashSet<ArtifactGroupingRowElement> _selectedGroupings { get; set; } = new HashSet<ArtifactGroupingRowElement>();
    /// <summary>
    /// Captured during render and read by ServerReload for the filter that goes with a search.
    /// </summary>
    private FilterSelectorComponent _filterSelectorComponent = null!;
    #endregion

    #region Injected Properties  
    [Inject]
    private ArtifactGroupingSearch SearchProvider { get; set; } = null!;
    [Inject]
    private ArtifactEntrySharedHelpers Helpers { get; set; } = null!;
    [Inject]
    private IArtifactGroupingProvider GroupingProvider { get; set; } = null!;
    [Inject]
    private IDialogService DialogService { get; set; } = null!;
    #endregion

    #region Nested Classes
    /// <summary>
    /// Equality rests on Id alone, so two rows with Id 7 but different titles or categories count
    /// as the same row.
    /// </summary>
    public class ArtifactGroupingRowElementComparer : IEqualityComparer<ArtifactGroupingRowElement>
    {
        #region IEqualityComparer<ArtifactGroupingRowElement> Members
        public bool Equals(ArtifactGroupingRowElement? x, ArtifactGroupingRowElement? y)
        {
            // The same reference, including both null, is equal; exactly one null is unequal.
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            return x.Id == y.Id;
        }

        public int GetHashCode(ArtifactGroupingRowElement obj)
        {
            // Hashes only the Id, which keeps hashing consistent with Equals.
            return obj.Id.GetHashCode();
        }
        #endregion
    }
    #endregion

    #region Rendering
    /// <summary>
    /// The sequence numbers are fixed literals so Blazor's diffing can match frames between
    /// renders; keep them unique and stable when adding parameters.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Search bar
        builder.OpenComponent<ArchiveSearchBar>(0);
        builder.AddComponentParameter(1, "SearchTermsChanged", EventCallback.Factory.Create<string>(this, OnSearchTermsChanged));
        builder.AddComponentReferenceCapture(2, value => _searchBar = (ArchiveSearchBar)value);
        builder.CloseComponent();

        // Filter selector
        builder.OpenComponent<FilterSelectorComponent>(3);
        builder.AddComponentParameter(4, "SelectedTitlePrefixEnabled", false);
        builder.AddComponentReferenceCapture(5, value => _filterSelectorComponent = (FilterSelectorComponent)value);
        builder.CloseComponent();

        // Data grid
        builder.OpenComponent<MudDataGrid<ArtifactGroupingRowElement>>(6);
        builder.AddComponentParameter(7, "MultiSelection", true);
        builder.AddComponentParameter(8, "Filterable", false);
        builder.AddComponentParameter(9, "SelectOnRowClick", true);
        // The grid calls ServerReload on each page change and on every ReloadServerData call made
        // elsewhere in this class.
        builder.AddComponentParameter(10, "ServerData", new Func<GridState<ArtifactGroupingRowElement>, Task<GridData<ArtifactGroupingRowElement>>>(ServerReload));
        builder.AddComponentParameter(11, "Comparer", _comparer);
        // Together with the callback below, this forms a two-way binding of the selection.
        builder.AddComponentParameter(12, "SelectedItems", _selectedGroupings);
        builder.AddComponentParameter(13, "SelectedItemsChanged", EventCallback.Factory.Create<HashSet<ArtifactGroupingRowElement>>(this, value => _selectedGroupings = value));
        builder.AddAttribute(14, "ToolBarContent", (RenderFragment)(toolbar =>
        {
            toolbar.OpenComponent<MudSpacer>(15);
            toolbar.CloseComponent();

            toolbar.OpenComponent<MudButton>(16);
            toolbar.AddComponentParameter(17, "Variant", Variant.Filled);
            toolbar.AddComponentParameter(18, "StartIcon", Icons.Material.Filled.Delete);
            toolbar.AddComponentParameter(19, "Color", Color.Error);
            toolbar.AddComponentParameter(20, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, OnDeleteClicked));
            toolbar.AddAttribute(21, "ChildContent", (RenderFragment)(content => content.AddContent(22, "Delete")));
            toolbar.CloseComponent();
        }));
        builder.AddAttribute(23, "Columns", (RenderFragment)(columns =>
        {
            columns.OpenComponent<SelectColumn<ArtifactGroupingRowElement>>(24);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<ArtifactGroupingRowElement, string>>(25);
            columns.AddComponentParameter(26, "Title", "Id");
            // The column titled Id shows ArtifactGroupingIdentifier, not the numeric Id used for
            // lookups and deletes.
            columns.AddComponentParameter(27, "Property", (System.Linq.Expressions.Expression<Func<ArtifactGroupingRowElement, string>>)(x => x.ArtifactGroupingIdentifier));
            columns.AddComponentParameter(28, "Sortable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<ArtifactGroupingRowElement, string>>(29);
            columns.AddComponentParameter(30, "Title", "Category");
            columns.AddComponentParameter(31, "Property", (System.Linq.Expressions.Expression<Func<ArtifactGroupingRowElement, string>>)(x => x.CategoryName));
            columns.AddComponentParameter(32, "Sortable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<ArtifactGroupingRowElement, string>>(33);
            columns.AddComponentParameter(34, "Title", "Title");
            columns.AddComponentParameter(35, "Property", (System.Linq.Expressions.Expression<Func<ArtifactGroupingRowElement, string>>)(x => x.Title));
            columns.AddComponentParameter(36, "Sortable", false);
            columns.CloseComponent();

            columns.OpenComponent<PropertyColumn<ArtifactGroupingRowElement, bool>>(37);
            columns.AddComponentParameter(38, "Title", "Publically Visible");
            columns.AddComponentParameter(39, "Property", (System.Linq.Expressions.Expression<Func<ArtifactGroupingRowElement, bool>>)(x => x.IsPublicallyVisible));
            columns.AddComponentParameter(40, "Sortable", false);
            columns.CloseComponent();

            columns.OpenComponent<TemplateColumn<ArtifactGroupingRowElement>>(41);
            columns.AddComponentParameter(42, "Title", "Edit");
            columns.AddComponentParameter(43, "CellTemplate", (RenderFragment<CellContext<ArtifactGroupingRowElement>>)(context => cell =>
            {
                cell.OpenComponent<MudIconButton>(44);
                cell.AddComponentParameter(45, "Color", Color.Primary);
                cell.AddComponentParameter(46, "Icon", Icons.Material.Filled.Edit);
                cell.AddComponentParameter(47, "Variant", Variant.Filled);
                // context.Item is captured per cell, so each Edit button opens the grouping of its
                // own row.
                cell.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnRowEditClick(context.Item)));
                cell.AddAttribute(49, "ChildContent", (RenderFragment)(content => content.AddContent(50, "Edit")));
                cell.CloseComponent();
            }));
            columns.CloseComponent();
        }));
        builder.AddAttribute(51, "PagerContent", (RenderFragment)(pager =>
        {
            pager.OpenComponent<MudDataGridPager<ArtifactGroupingRowElement>>(52);
            pager.CloseComponent();
        }));
        builder.AddComponentReferenceCapture(53, value => DataGrid = (MudDataGrid<ArtifactGroupingRowElement>)value);
        builder.CloseComponent();
    }
    #endregion

    #region Lifecycle Methods
    /// <summary>
    /// Loads the first page of 25 into ArtifactGroupingRows; SetGroupingRows throws if any grouping
    /// has a null identifier.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        SetGroupingRows(await GroupingProvider.GetGroupingsPaged(startPage: 1, pageSize: 25));


        await base.OnInitializedAsync();
        StateHasChanged();
    }
    #endregion

    #region Public Methods
    /// <summary>
    /// Reads the grid's current selection and fetches each full grouping by Id, awaiting the
    /// lookups one at a time; an empty selection gives an empty list.
    /// </summary>
    public async Task<List<ArtifactGrouping>> SelectedItems()
    {
        List<ArtifactGrouping> selectedGroupings = new List<ArtifactGrouping>();
        foreach (ArtifactGroupingRowElement row in DataGrid!.SelectedItems)
        {
            selectedGroupings.Add(await GroupingProvider.GetGroupingAsync(row.Id));
        }

        return selectedGroupings;
    }

    public void ClearSelected()
    {
        // The grid receives the new empty set through its SelectedItems parameter on the next
        // render.
        _selectedGroupings = new HashSet<ArtifactGroupingRowElement>(_comparer);
    }

    /// <summary>
    /// Builds rows from whole groupings; a null identifier or category becomes an empty string
    /// here, whereas ServerReload throws on a null identifier.
    /// </summary>
    public Task SetSelectedItemsAsync(IEnumerable<ArtifactGrouping> groupingsToSelect)
    {
        var selected = groupingsToSelect.Select(grouping => new ArtifactGroupingRowElement()
        {
            Id = grouping.Id,
            Title = grouping.Title,
            ArtifactGroupingIdentifier = grouping.ArtifactGroupingIdentifier ?? string.Empty,
            CategoryName = grouping.Category?.Name ?? string.Empty,
            IsPublicallyVisible = grouping.IsPublicallyVisible
        });

        // The comparer collapses groupings that share an Id into one selected row.
        _selectedGroupings = new HashSet<ArtifactGroupingRowElement>(selected, _comparer);

        StateHasChanged();
        // The work is synchronous; the Task only fits an async calling pattern.
        return Task.CompletedTask;
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Clears before refilling, so a throw on a null identifier leaves only the rows added before
    /// it.
    /// </summary>
    private void SetGroupingRows(IEnumerable<ArtifactGrouping> groupings)
    {
        ArtifactGroupingRows.Clear();
        foreach (ArtifactGrouping grouping in groupings)
        {
            ArtifactGroupingRows.Add(new ArtifactGroupingRowElement()
            {
                ArtifactGroupingIdentifier = grouping.ArtifactGroupingIdentifier ?? throw new ArgumentNullException(nameof(grouping), "Got a null grouping identifier"),
                CategoryName = grouping.Category.Name,
                Title = grouping.Title,
                IsPublicallyVisible = grouping.IsPublicallyVisible,
                Id = grouping.Id
            });
        }
    }

    /// <summary>
    /// Fetches the grouping again by Id instead of using the row's fields, then opens
    /// AddGroupingDialog in update mode with a validation model built from it.
    /// </summary>
    private async Task OnRowEditClick(ArtifactGroupingRowElement row)
    {
        // Construct the dialog
        var parameters = new DialogParameters();
        ArtifactGrouping model = await GroupingProvider.GetGroupingAsync(row.Id);

        parameters.Add("Model", ArtifactGroupingValidationModel.ToValidationModel(model));
        parameters.Add("IsUpdate", true);

        // Add Dialog Options
        DialogOptions options = new DialogOptions()
        {
            MaxWidth = MaxWidth.ExtraExtraLarge,
            FullWidth = true,
        };

        // Show the dialog
        IDialogReference dialog = await DialogService.ShowAsync<AddGroupingDialog>("Edit Grouping", parameters, options);

        // Handle the dialog result
        DialogResult result = await dialog.Result;
        // A cancelled or null result leaves the grid as it is.
        if (result != null && !result.Canceled)
        {
            // The cast expects the dialog to return an ArtifactGroupingValidationModel as its
            // Data.
            await Helpers.OnGroupingPublished((ArtifactGroupingValidationModel)result.Data);


            await DataGrid!.ReloadServerData();
        }
    }

    private async Task OnDeleteClicked(MouseEventArgs args)
    {
        // Holds the grid's selection set as it is at click time; its count goes into the prompt.
        HashSet<ArtifactGroupingRowElement> selected = DataGrid!.SelectedItems;

        // Send confirmation dialog
        var confirmed = await DialogService.ShowMessageBox(new MessageBoxOptions() { Message = $"Are you sure you want to delete {selected.Count} groupings?", Title = "Delete Groupings", CancelText = "Cancel", YesText = "Delete" });

        // ShowMessageBox returns a nullable bool, so a dismissed box (null) is handled the same as
        // Cancel.
        if (confirmed == true)
        {
            foreach (ArtifactGroupingRowElement grouping in selected)
            {
                // Deletes one at a time, awaiting each; an exception stops the remaining
                // deletions.
                await GroupingProvider.DeleteGroupingAsync(grouping.Id);
            }

            // The deleted rows are no longer ticked, so the next prompt counts only new ticks.
            ClearSelected();
        }

        // Reloads whether or not the deletion was confirmed.
        await DataGrid!.ReloadServerData();
        StateHasChanged();
    }

    /// <summary>
    /// The grid's page index is zero-based and the providers are one-based, so grid page 0 is
    /// requested as page 1 and grid page 2 as page 3.
    /// </summary>
    private async Task<GridData<ArtifactGroupingRowElement>> ServerReload(GridState<ArtifactGroupingRowElement> state)
    {
        // The pager receives the count of the rows the branch pages through.
        int totalItems = await GroupingProvider.GetTotalCount();
        // Copied before searching so search pages have the same size as the grid's pages.
        SearchProvider.PageSize = state.PageSize;

        IEnumerable<ArtifactGrouping> groupings;

        if (string.IsNullOrEmpty(_searchString))
        {
            groupings = await GroupingProvider.GetGroupingsPaged(state.Page + 1, state.PageSize);
            totalItems = await GroupingProvider.GetTotalCount();
        }
        else
        {
            // The search uses the filter currently chosen in the filter selector.
            await SearchProvider.Search(_searchString, _filterSelectorComponent.SelectedFilter, state.Page + 1);
            groupings = SearchProvider.SearchResults!;
            totalItems = SearchProvider.TotalResults;
        }

        // Select is deferred, so the mapping, and any throw on a null identifier, happens when the
        // grid enumerates Items.
        IEnumerable<ArtifactGroupingRowElement> pagedItems = groupings.Select(grouping => new ArtifactGroupingRowElement
        {
            Id = grouping.Id,
            Title = grouping.Title,
            ArtifactGroupingIdentifier = grouping.ArtifactGroupingIdentifier ?? throw new ArgumentNullException(nameof(grouping), "Got a null ArtifactGroupingIdentifier"),
            CategoryName = grouping.Category.Name,
            IsPublicallyVisible = grouping.IsPublicallyVisible
        });

        StateHasChanged();
        return new GridData<ArtifactGroupingRowElement>()
        {
            TotalItems = totalItems,
            Items = pagedItems
        };
    }

    /// <summary>
    /// Stores the terms and then reloads; empty terms return the grid to plain paging of all
    /// groupings.
    /// </summary>
    private async Task OnSearchTermsChanged(string terms)
    {
        _searchString = terms;
        // Refresh the table
        await DataGrid!.ReloadServerData();
    }
    #endregion
}
