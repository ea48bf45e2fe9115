using System.ComponentModel.DataAnnotations;
using AlneRa.DataAccess;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Identity;

namespace AlneRa.Blazor.Components.Account.Pages;

public partial class Login
{
    /// <summary>
    /// The id of the provider icon that the provider links' hover handlers mark.
    /// </summary>
    private const string loginElementId = "providerIcon";

    [Inject]
    private SignInManager<ApplicationUser> SignInManager { get; set; } = null!;

    [Inject]
    private UserManager<ApplicationUser> UserManager { get; set; } = null!;

    [Inject]
    private LoadingStateService LoadingStateService { get; set; } = null!;

    [CascadingParameter]
    private HttpContext HttpContext { get; set; } = null!;

    [SupplyParameterFromForm]
    private InputModel Input { get; set; } = null!;

    [SupplyParameterFromQuery]
    private string? ReturnUrl { get; set; }

    private string? errorMessage;

    private ExternalProvider[]? providers;

    private bool IsLoading { get; set; }

    /// <summary>
    /// Password sign-in counts as a login method whenever the user store keeps passwords.
    /// </summary>
    private bool HasLoginMethods => UserManager.SupportsUserPassword || providers is { Length: > 0 };

    protected override async Task OnInitializedAsync()
    {
        // A posted form supplies Input; a plain visit starts with an empty one.
        Input ??= new();

        if (HttpMethods.IsGet(HttpContext.Request.Method))
        {
            // Clear the existing external cookie to ensure a clean login process.
            await HttpContext.SignOutAsync(IdentityConstants.ExternalScheme);
        }

        // A message that a redirect brought here, such as a failed external sign-in.
        errorMessage = HttpContext.Request.Cookies[IdentityRedirectManager.StatusCookieName];

        providers = (await SignInManager.GetExternalAuthenticationSchemesAsync())
            .Select(scheme => new ExternalProvider(scheme.Name, scheme.DisplayName ?? scheme.Name))
            .ToArray();
    }

    public async Task LoginUser()
    {
        IsLoading = true;
        // User names are the users' email addresses.
        var result = await SignInManager.PasswordSignInAsync(Input.Email, Input.Password, Input.RememberMe, lockoutOnFailure: false);
        IsLoading = false;

        if (result.Succeeded)
        {
            Logger.LogInformation("User logged in.");
            RedirectManager.RedirectTo(ReturnUrl);
        }
        else if (result.IsLockedOut)
        {
            Logger.LogWarning("User account locked out.");
            RedirectManager.RedirectTo("Account/Lockout");
        }
        else
        {
            errorMessage = "Error: Invalid login attempt.";
        }
    }

    /// <summary>
    /// An external authentication scheme as the provider links show it. The schemes carry no
    /// icon, so Icon stays empty.
    /// </summary>
    private sealed record ExternalProvider(string Name, string DisplayName)
    {
        public string? Icon { get; init; }
    }

    private sealed class InputModel
    {
        [Required]
        [EmailAddress]
        public string Email { get; set; } = "";

        [Required]
        [DataType(DataType.Password)]
        public string Password { get; set; } = "";

        [Display(Name = "Remember me?")]
        public bool RememberMe { get; set; }
    }
}
