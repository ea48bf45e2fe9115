using System.Diagnostics.CodeAnalysis;
using Microsoft.AspNetCore.Components;

namespace AlneRa.Blazor.Components.Account;

/// <summary>
/// Redirects from the statically rendered account pages. During static rendering NavigateTo ends
/// the render with a redirect, so the methods do not return.
/// </summary>
public sealed class IdentityRedirectManager(NavigationManager navigationManager, IHttpContextAccessor httpContextAccessor)
{
    /// <summary>
    /// The status message travels to the next page in this short-lived cookie; the Login page shows it.
    /// </summary>
    public const string StatusCookieName = "Identity.StatusMessage";

    private static readonly CookieBuilder StatusCookieBuilder = new()
    {
        SameSite = SameSiteMode.Strict,
        HttpOnly = true,
        IsEssential = true,
        MaxAge = TimeSpan.FromSeconds(5),
    };

    [DoesNotReturn]
    public void RedirectTo(string? uri)
    {
        uri ??= "";

        // An absolute address must lie under the site's base address (ToBaseRelativePath throws
        // otherwise), so no page redirects off the site.
        if (!Uri.IsWellFormedUriString(uri, UriKind.Relative))
        {
            uri = navigationManager.ToBaseRelativePath(uri);
        }

        // During static rendering NavigateTo throws the NavigationException that the framework turns
        // into a redirect, so the line after it is reached only from an interactive page.
        navigationManager.NavigateTo(uri);
        throw new InvalidOperationException($"{nameof(IdentityRedirectManager)} can only be used during static rendering.");
    }

    /// <summary>
    /// A popup's ReturnUrl is already the page that opened it (ExternalLogin.TryGetUrl), so both
    /// display types end on the target page.
    /// </summary>
    [DoesNotReturn]
    public void RedirectTo(string? uri, DisplayManager.DisplayType displayType) => RedirectTo(uri);

    [DoesNotReturn]
    public void RedirectToWithStatus(string message, string uri)
    {
        httpContextAccessor.HttpContext!.Response.Cookies.Append(StatusCookieName, message, StatusCookieBuilder.Build(httpContextAccessor.HttpContext));
        RedirectTo(uri);
    }

    /// <summary>
    /// Sends a failed external sign-in back to the Login page, which shows the messages as one error.
    /// </summary>
    [DoesNotReturn]
    public void RedirectToErrorWindowWithStatus(List<Message> messages) =>
        RedirectToWithStatus($"Error: {string.Join(" ", messages.Select(m => m.Text))}", "Account/Login");
}
