/*
 * Shows the external login choices. OnInitializedAsync loads the authentication schemes from the
 * sign-in manager into externalLogins, and BuildRenderTree reads that array. With no schemes it
 * renders only a notice. Otherwise it builds a POST form to Account/PerformExternalLogin with an
 * antiforgery token, a hidden ReturnUrl taken from the query string, and one submit button per
 * scheme. Each button's value is the scheme's Name, so the button pressed tells the endpoint which
 * provider to use.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Identity;
using AlneRa.Blazor.Components.Account;

namespace AlneRa.Blazor.Components.Account.Shared;

public class ExternalLoginPicker : ComponentBase
{
    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = null!;

    [Inject]
    private IdentityRedirectManager RedirectManager { get; set; } = null!;

    [SupplyParameterFromQuery]
    private string? ReturnUrl { get; set; }

    /// <summary>
    /// Starts empty rather than null, so Length is safe to read in any render that happens before
    /// OnInitializedAsync assigns it.
    /// </summary>
    private AuthenticationScheme[] externalLogins = [];

    protected override async Task OnInitializedAsync()
    {
        externalLogins = (await SignInManager.GetExternalAuthenticationSchemesAsync()).ToArray();

    }

    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder builder)
    {
        // Zero schemes emits only the notice and returns, so none of the form markup below is
        // built.
        if (externalLogins.Length == 0)
        {
            builder.AddMarkupContent(0, "<div><p>\n            There are no external authentication services configured. See this <a href=\"https://go.microsoft.com/fwlink/?LinkID=532715\">article\n            about setting up this ASP.NET application to support logging in via external services</a>.\n        </p></div>");

            return;
        }

        builder.OpenElement(1, "form");
        builder.AddAttribute(2, "class", "form-horizontal");
        builder.AddAttribute(3, "action", "Account/PerformExternalLogin");
        builder.AddAttribute(4, "method", "post");
        builder.OpenElement(5, "div");
        builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.AntiforgeryToken>(6);
        builder.CloseComponent();
        builder.AddMarkupContent(7, "\n            ");
        builder.OpenElement(8, "input");
        builder.AddAttribute(9, "type", "hidden");
        builder.AddAttribute(10, "name", "ReturnUrl");
        builder.AddAttribute(11, "value", ReturnUrl);
        builder.CloseElement();
        builder.AddMarkupContent(12, "\n            ");
        builder.OpenElement(13, "p");

        // Every iteration reuses sequence numbers 14 to 20. Blazor's diff expects one fixed number
        // per source position, so repeated buttons share them instead of computing new ones.
        foreach (var provider in externalLogins)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "submit");
            builder.AddAttribute(16, "class", "btn btn-primary");
            builder.AddAttribute(17, "name", "provider");
            builder.AddAttribute(18, "value", provider.Name);
            builder.AddAttribute(19, "title", "Log in using your " + provider.DisplayName + " account");
            builder.AddContent(20, provider.DisplayName);
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
}
