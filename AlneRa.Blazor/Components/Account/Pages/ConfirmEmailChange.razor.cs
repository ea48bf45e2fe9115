/*
 * Supplies the email change confirmation page with the injected user manager, sign-in manager and
 * redirect manager. The null! initializers only quiet nullable warnings until injection sets them.
 */
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;

namespace AlneRa.Blazor.Components.Account.Pages;

public partial class ConfirmEmailChange
{
    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; } = null!;

    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = null!;

    [Inject]
    private IdentityRedirectManager RedirectManager { get; set; } = null!;
}
