using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor;

/// <summary>
/// Various helpers for use in the code.
/// </summary>
public static class HelperExtensions
{
    /// <summary>
    /// Force the page to reload instead.
    /// </summary>
    public static void ReloadPage(this NavigationManager manager)
    {
        // Passing true bypasses client-side routing so the browser reloads the page.
        manager.NavigateTo(manager.Uri, true);
    }
}
