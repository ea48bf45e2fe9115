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

    /// <summary>
    /// The text with its first character upper-cased, as for a provider's name on the login page.
    /// </summary>
    public static string FirstCharToUpper(this string text) =>
        text.Length == 0 ? text : char.ToUpperInvariant(text[0]) + text[1..];
}
