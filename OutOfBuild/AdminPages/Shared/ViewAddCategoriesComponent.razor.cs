using Microsoft.AspNetCore.Components;
using MudBlazor;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages.Shared
{

    [Route("/categories")]
    public partial class ViewAddCategoriesComponent : ComponentBase
    {
    }
}
