/*
 * Shows a single category field and reports edits to its name or description to the parent, each
 * as an (Index, text) pair, so the parent can update its lists by position.
 */
using Microsoft.AspNetCore.Components;
using System;
using System.Threading.Tasks;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class CategoryFieldCardComponent
    {
        [Parameter]
        public int Index { get; set; }

        [Parameter]
        public string FieldName { get; set; } = "";

        [Parameter]
        public string FieldDescription { get; set; } = "";

        [Parameter]
        public EventCallback<(int index, string value)> OnNameUpdate { get; set; }

        [Parameter]
        public EventCallback<(int index, string value)> OnDescriptionUpdate { get; set; }

        private async Task OnNameChanged()
        {
            // Sends FieldName as it stands when this runs, together with this card's position.
            await OnNameUpdate.InvokeAsync((Index, FieldName));
        }

        private async Task OnDescriptionChanged()
        {
            await OnDescriptionUpdate.InvokeAsync((Index, FieldDescription));
        }
    }
}
