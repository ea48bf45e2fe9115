/*
 * Card for one category field's name and description. Edits go back through callbacks as (Index,
 * text) pairs, so the parent knows which field in its list changed.
 */
using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.AdminPages.Shared
{
    public partial class CategoryFieldCardComponent : ComponentBase
    {
        [Parameter]
        public int Index { get; set; }
        [Parameter]
        public string FieldName { get; set; }
        [Parameter]
        public string FieldDescription { get; set; }
        [Parameter]
        public EventCallback<(int,string)> OnNameUpdate { get; set; }
        [Parameter]
        public EventCallback<(int, string)> OnDescriptionUpdate { get; set; }
    }
}
