/*
 * Dialog for creating or updating a category, which keeps the category's prior name for updates.
 */
using Microsoft.AspNetCore.Components;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages.Shared
{

    public partial class CategoryCreatorDialog : ComponentBase
    {
        [Parameter]
        public CategoryValidationModel ValidationModel { get; set; }
        [Parameter]
        public bool IsUpdate { get; set; } = false;
        [Parameter]
        public string? OriginalName { get; set; }

        protected override void OnParametersSet()
        {
            // Replaces a missing model with a new one on every parameter set, so bindings never
            // see null.
            if (ValidationModel is null)
                ValidationModel = new();
        }
    }
}
