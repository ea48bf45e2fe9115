/*
 * Holds a reference to the admin home page's MudBlazor tab set.
 */
using MudBlazor;

namespace AlneRa.Blazor.AdminPages
{
    public partial class AdminHome
    {
        private MudTabs _tabset = null!;
    }
}
