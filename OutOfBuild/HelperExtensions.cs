/*
 * Forces a full browser reload by navigating to the current address with forceLoad.
 */
using Microsoft.AspNetCore.Components;
using AlneRa.Blazor.Components.Account.Shared;

namespace AlneRa.Blazor;

public static class HelperExtensions
{
    public static void ReloadPage(this NavigationManager manager)
    {
        manager.NavigateTo(manager.Uri, forceLoad: true);
    }
}
