/*
 * Page model whose empty GET handler loads no data.
 */
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace AlneRa.Blazor.AdminPages.MyFeature.Pages
{
    public class Page1Model : PageModel
    {
        public void OnGet()
        {

        }
    }
}
