/*
 * Supplies the email confirmation page with the injected user manager and the redirect manager it
 * needs.
 */
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;

namespace AlneRa.Blazor.Components.Account.Pages;

public partial class ConfirmEmail
{
    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; } = null!;

    [Inject]
    private IdentityRedirectManager RedirectManager { get; set; } = null!;
}
