/*
 * Razor Pages model whose GET handler does nothing beyond rendering.
 */
namespace AlneRa.Blazor.CustomComponents.MyFeature.Pages;

using Microsoft.AspNetCore.Mvc.RazorPages;

public class Page1Model : PageModel
{
    public void OnGet()
    {

    }
}
