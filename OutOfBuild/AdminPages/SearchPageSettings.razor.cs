/*
 * Admin settings component that holds the search page's slider entries and a per-slider artifact
 * count. The entry list gets one blank entry on the first parameter set. A generic Enter handler
 * adds a non-null value to a chip container and then runs the caller's reset.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.CustomComponents;
using Microsoft.AspNetCore.Components.Web;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages
{
    public partial class SearchPageSettings
    {
        [Parameter]
        public int ArtifactsPerSlider { get; set; }
        public List<SearchPageSliderEntry> SliderEntries { get ; set; }

        protected override async Task OnParametersSetAsync()
        {
            // Runs on every parameter update; only the first starts the list with a single new
            // entry, so later updates keep the admin's edits.
            SliderEntries ??= [new SearchPageSliderEntry()];
        }
        public async Task HandleChipContainerEnter<Type>(KeyboardEventArgs args, ChipContainer<Type> container, Type value, Action resetInputAction) 
        {
            // A null value leaves both the container and the input untouched, so the reset runs
            // only after an add.
            if(value is null)
            {
                return;
            }
            container.Add(value);
            resetInputAction();
        }

        private async Task Submit(MouseEventArgs args)
        {
        }

        private async Task Reset(MouseEventArgs args)
        {
        }

    }
}
