/*
 * Backs a MudBlazor data grid of artifact grouping rows kept in memory, each row carrying its own
 * selection flag. The grid's reload callback serves the whole ArtifactGroupingRows list. Callers
 * read, clear or replace the selection through the public methods. Row clicks toggle one row and
 * trigger a re-render.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages
{
    public partial class ArchiveGroupingsTable : ComponentBase
    {
        public MudDataGrid<ArtifactGroupingRowElement> DataGrid { get; set; } = new ();

        public List<ArtifactGroupingRowElement> ArtifactGroupingRows { get; set; } = [];

        public class ArtifactGroupingRowElementComparer : IEqualityComparer<ArtifactGroupingRowElement>
        {
            public bool Equals(ArtifactGroupingRowElement? x, ArtifactGroupingRowElement? y)
            {
                // Both sides must be non-null to deconstruct, so a null on either side, even both,
                // gives false; otherwise rows are equal when their first components match.
                return (x, y) switch
                {
                    (var (xId, _, _, _, _, _, _), var (yId, _, _, _, _, _, _)) => xId == yId,
                    _ => false,
                };
            }

            public int GetHashCode(ArtifactGroupingRowElement obj)
            {
                return obj.GetHashCode();
            }
        }

        protected override async Task OnInitializedAsync()
        {
            await base.OnInitializedAsync();
        }

        private async Task OnAnyMouseDownAsync(MouseEventArgs args, ArtifactGroupingRowElement row)
        {
            // Button 2 is the right mouse button; other buttons do nothing here.
            if (args.Button == 2)
            {
                await InvokeAsync(StateHasChanged);
            }
        }

        private async Task<GridData<ArtifactGroupingRowElement>> ServerReloadAsync(GridState<ArtifactGroupingRowElement> state)
        {
            string searchString = state.FilterDefinitions.FirstOrDefault()?.Value?.ToString()?.ToLower() ?? "";
            SortDefinition<ArtifactGroupingRowElement>? sortDefinition = state.SortDefinitions.FirstOrDefault();

            // Every row and the full count are returned, so the grid always receives the whole
            // list.
            return new GridData<ArtifactGroupingRowElement>
            {
                Items = this.ArtifactGroupingRows,
                TotalItems = this.ArtifactGroupingRows.Count
            };
        }

        public async Task<List<ArtifactGrouping>> SelectedItems()
        {
            // Groupings come back in row order, one for each selected row.
            return [
                ..this.ArtifactGroupingRows
                    .Where(r => r.IsSelected)
                    .Select(r => r.ArtifactGrouping)
                ];
        }

        public void ClearSelected()
        {
            this.ArtifactGroupingRows.ForEach(g => g.IsSelected = false);
        }

        public Task SetSelectedItemsAsync(IEnumerable<ArtifactGrouping> groupingsToSelect)
        {
            // Clearing first makes the call replace the earlier selection rather than add to it.
            this.ClearSelected();
            // Rows match by Resolver: for groupings with Resolvers A and B and rows with A and C,
            // only the A row is selected.
            var selectRows = this.ArtifactGroupingRows.Where(a => groupingsToSelect.Select(g => g.Resolver).ToHashSet().Contains(a.ArtifactGrouping.Resolver)).ToList();
            selectRows.ForEach(r => r.IsSelected = true);
            return Task.CompletedTask;
        }

        private async Task OnSelectRowClickedAsync(ArtifactGroupingRowElement rowItem)
        {
            rowItem.IsSelected = !rowItem.IsSelected;

            await InvokeAsync(StateHasChanged);
        }
    }
}
