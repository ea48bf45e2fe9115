/*
 * Razor page model whose GET handler only records the current page name in ViewData for its view.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AlneRa.Blazor.ArchiveSearch.MyFeature.Pages
{
    public class Page1Model : PageModel
    {
        public void OnGet()
        {
            ViewData["CurrentPage"] = "MyFeature_Page1";
        }
    }
}
