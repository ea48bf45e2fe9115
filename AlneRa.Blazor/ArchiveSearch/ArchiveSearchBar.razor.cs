/*
 * Defines the filter choices for an archive search and a search bar that reports its terms and
 * chosen filter to the parent through change callbacks. Terms are sent up only on Enter; a filter
 * change is sent up at once and the bar re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Forms;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.ArchiveSearch
{
    /// <summary>
    /// All is the first member and so the default value, which the filter parse falls back to.
    /// </summary>
    public enum ArchiveSearchFilterType
    {
        All,
        Tags,
        Defects,
        ListedNames,
        Title,
        Description,
        Filenames,
        ArtifactTranscriptions
    }

    public partial class ArchiveSearchBar : ComponentBase
    {
        [Inject]
        private NavigationManager? NavigationManager { get; set; }
        [Parameter]
        public string SearchTerms { get; set; } = "";
        [Parameter]
        public EventCallback<string> SearchTermsChanged { get; set; }
        [Parameter]
        public ArchiveSearchFilterType SelectedFilter { get; set; } = ArchiveSearchFilterType.All;
        [Parameter]
        public EventCallback<ArchiveSearchFilterType> SelectedFilterChanged { get; set; }

        private async Task OnKeyPress(KeyboardEventArgs args) {
            if (args.Key == "Enter") {
                Console.WriteLine("Enter key pressed via JS event listener!");
                // The parent searches with the new terms: SearchArchive also puts them in the
                // address, ArchiveGroupingsTable narrows its grid.
                await SearchTermsChanged.InvokeAsync(SearchTerms);
            }
        }

        private async Task OnFilterInputChanged(ChangeEventArgs args) {
            // When the value is null or is not an exact, case-sensitive member name, TryParse
            // fails and leaves filterType at its default, All, instead of throwing.
            Enum.TryParse((string)args.Value!, out ArchiveSearchFilterType filterType);
            this.SelectedFilter = filterType;
            await SelectedFilterChanged.InvokeAsync(this.SelectedFilter);

            // Re-renders with the locally set filter, since the parent does not have to pass
            // SelectedFilter back.
            this.StateHasChanged();
        }
    }
}
