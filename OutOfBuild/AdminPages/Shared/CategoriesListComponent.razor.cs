/*
 * Routable list of archive categories at /categorieslist. The host can supply child content, hide
 * the delete button (it is shown by default) and react through two callbacks when a category is
 * clicked or deleted.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages.Shared
{
    [Route("/categorieslist")]
    public partial class CategoriesListComponent : ComponentBase
    {
        [Parameter]
        public RenderFragment? ChildContent { get; set; }
        [Parameter]
        public bool ShowDeleteButton { get; set; } = true;
        [Parameter]
        public EventCallback<ArchiveCategory> ListItemClickedCallback { get; set; }
        [Parameter]
        public EventCallback<ArchiveCategory> OnDeleteClickedCallback { get; set; }
        protected override async Task OnInitializedAsync()
        {
        }
        public async Task RefreshData()
        {
        }
    }

}
