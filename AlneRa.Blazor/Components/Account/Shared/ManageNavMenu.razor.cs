/*
 * Records once, on initialization, whether any external authentication scheme is registered.
 */
namespace AlneRa.Blazor.Components.Account.Shared;

public partial class ManageNavMenu
{
    private bool hasExternalLogins;

    protected override async Task OnInitializedAsync()
    {
        hasExternalLogins = (await SignInManager.GetExternalAuthenticationSchemesAsync()).Any();
    }
}
