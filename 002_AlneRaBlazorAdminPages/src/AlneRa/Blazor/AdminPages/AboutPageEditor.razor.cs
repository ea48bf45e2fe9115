using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using AlneRa.Blazor.AdminPages.Shared;

namespace AlneRa.Blazor.AdminPages
{
    public partial class AboutPageEditor
    {
        protected override void OnInitialized()
        {
            // Runs once, when the component first initializes, so later parameter updates leave
            // this value as it is.
            _htmlContent = "Save me";
        }

        async Task SaveMarkdown(MouseEventArgs args)
        {

        }
    }
}
