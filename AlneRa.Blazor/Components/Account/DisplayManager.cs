using Microsoft.AspNetCore.Http;

namespace AlneRa.Blazor.Components.Account;

/// <summary>
/// Tells whether an account page is shown in the browser window or in a popup opened for an
/// external sign-in. A popup's address carries display=popup.
/// </summary>
public static class DisplayManager
{
    public enum DisplayType
    {
        Window,
        Popup,
    }

    public const string DisplayQueryKey = "display";

    public static DisplayType GetDisplayType(HttpContext httpContext) =>
        httpContext.Request.Query[DisplayQueryKey] == "popup" ? DisplayType.Popup : DisplayType.Window;
}
