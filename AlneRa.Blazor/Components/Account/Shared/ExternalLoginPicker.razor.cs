using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Identity;
using AlneRa.Blazor.Components.Account;

namespace AlneRa.Blazor.Components.Account.Shared;

/// <summary>
/// Renders one submit button per external authentication scheme, posting to
/// Account/PerformExternalLogin.
/// </summary>
public class ExternalLoginPicker : ComponentBase
{
    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = null!;

    [Inject]
    private IdentityRedirectManager RedirectManager { get; set; } = null!;

    [SupplyParameterFromQuery]
    private string? ReturnUrl { get; set; }

    private AuthenticationScheme[] externalLogins = [];

    protected override async Task OnInitializedAsync()
    {
        // Schemes are read once, when the component initialises.
        externalLogins = (await SignInManager.GetExternalAuthenticationSchemesAsync()).ToArray();

    }

    protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // With no schemes configured, only the help text is rendered and no form.
        if (externalLogins.Length == 0)
        {
            __builder.AddMarkupContent(0, "<div><p>\n            There are no external authentication services configured. See this <a href=\"https://go.microsoft.com/fwlink/?LinkID=532715\">article\n            about setting up this ASP.NET application to support logging in via external services</a>.\n        </p></div>");

            return;
        }

        __builder.OpenElement(1, "form");
        __builder.AddAttribute(2, "class", "form-horizontal");
        __builder.AddAttribute(3, "action", "Account/PerformExternalLogin");
        __builder.AddAttribute(4, "method", "post");
        __builder.OpenElement(5, "div");
        // The antiforgery token must sit inside the form so the POST can be validated.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Forms.AntiforgeryToken>(6);
        __builder.CloseComponent();
        __builder.AddMarkupContent(7, "\n            ");
        __builder.OpenElement(8, "input");
        __builder.AddAttribute(9, "type", "hidden");
        __builder.AddAttribute(10, "name", "ReturnUrl");
        // Carries the ReturnUrl query value through the POST.
        __builder.AddAttribute(11, "value", ReturnUrl);
        __builder.CloseElement();
        __builder.AddMarkupContent(12, "\n            ");
        __builder.OpenElement(13, "p");

        foreach (var provider in externalLogins)
        {
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "type", "submit");
            __builder.AddAttribute(16, "class", "btn btn-primary");
            // Only the clicked button submits its value, so the scheme Name sent as "provider"
            // picks the sign-in service; DisplayName is just the label.
            __builder.AddAttribute(17, "name", "provider");
            __builder.AddAttribute(18, "value", provider.Name);
            __builder.AddAttribute(19, "title", "Log in using your " + provider.DisplayName + " account");
            __builder.AddContent(20, provider.DisplayName);
            __builder.CloseElement();
        }

        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
