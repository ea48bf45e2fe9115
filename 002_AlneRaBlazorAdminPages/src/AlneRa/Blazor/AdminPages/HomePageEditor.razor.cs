using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using AlneRa.Blazor.AdminPages.Shared;

namespace AlneRa.Blazor.AdminPages
{
    public partial class HomePageEditor
    {
        protected override void OnInitialized()
        {
            // Set once, at first initialization; later parameter changes do not reassign it.
            _htmlContent = "Save me";
        }

        async Task SaveMarkdown(MouseEventArgs args)
        {

        }
    }
}
