using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.ArchiveSearch
{
    public partial class FilterSelectorComponent : ComponentBase
    {
        /// <summary>
        /// Shows the picker for the first letter of the title beside the filter select.
        /// </summary>
        [Parameter]
        public bool SelectedTitlePrefixEnabled { get; set; } = true;

        /// <summary>
        /// Read by the parent when it runs a search.
        /// </summary>
        public ArchiveSearchFilterType SelectedFilter { get; private set; } = ArchiveSearchFilterType.All;

        /// <summary>
        /// The letter titles must start with; null when none is picked.
        /// </summary>
        public string? SelectedTitlePrefix { get; private set; }
    }
}
