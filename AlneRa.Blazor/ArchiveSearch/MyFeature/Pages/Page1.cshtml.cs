/*
 * Razor Page model with an empty GET handler, so the page renders without loading data.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AlneRa.Blazor.ArchiveSearch.MyFeature.Pages
{
    public class Page1Model : PageModel
    {
        public void OnGet()
        {
        }
    }
}
