using System.Security.Claims;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;

namespace AlneRa.Blazor.Components.Account.Pages;

public partial class ExternalLogin
{
    /// <summary>
    /// The query key under which a popup carries the address of the page that opened it.
    /// </summary>
    private const string OpenerPathQueryKey = "path";

    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; } = null!;

    [Inject]
    private LoadingStateService LoadingStateService { get; set; } = null!;

    [CascadingParameter]
    private HttpContext HttpContext { get; set; } = null!;

    /// <summary>
    /// In a popup, the page to return to is the one that opened the popup. Without that address
    /// the ReturnUrl stays as it came.
    /// </summary>
    private string? TryGetUrl() =>
        HttpContext.Request.Query.TryGetValue(OpenerPathQueryKey, out var path) ? path.ToString() : ReturnUrl;

    /// <summary>
    /// Gives the new user the claims the provider vouched for, beyond the identifier, name and
    /// email that signing in issues from the user record. Throws when the store refuses them.
    /// </summary>
    private async Task WelcomeUserClaims(ApplicationUser user, ExternalLoginInfo info)
    {
        var claims = info.Principal.Claims
            .Where(c => c.Type is not (ClaimTypes.NameIdentifier or ClaimTypes.Name or ClaimTypes.Email))
            .ToList();
        if (claims.Count == 0)
        {
            return;
        }

        var result = await UserManager.AddClaimsAsync(user, claims);
        if (!result.Succeeded)
        {
            throw new InvalidOperationException(string.Join(" ", result.Errors.Select(e => e.Description)));
        }
    }
}
