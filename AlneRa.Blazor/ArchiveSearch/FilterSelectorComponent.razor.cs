using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.ArchiveSearch
{
    public partial class FilterSelectorComponent : ComponentBase
    {
        /// <summary>
        /// Set by ArchiveGroupingsTable, which turns the title prefix off; this selector offers the
        /// filter alone, so nothing reads it.
        /// </summary>
        [Parameter]
        public bool SelectedTitlePrefixEnabled { get; set; }

        /// <summary>
        /// Read by the parent when it runs a search.
        /// </summary>
        public ArchiveSearchFilterType SelectedFilter { get; private set; } = ArchiveSearchFilterType.All;
    }
}
