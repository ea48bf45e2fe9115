/*
 * Razor Pages model whose GET handler is empty, so the page renders with no data prepared.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AlneRa.Blazor.ArtifactGroupingDisplay.MyFeature.Pages
{
    public class Page1Model : PageModel
    {
        public void OnGet()
        {
        }
    }
}
