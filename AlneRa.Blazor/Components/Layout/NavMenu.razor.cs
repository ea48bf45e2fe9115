/*
 * Renders the site's side navigation menu: four fixed links, then either an account link and
 * logout form for signed-in users or register and login links for everyone else, chosen by
 * AuthorizeView. The logout form posts the current page's base-relative path as ReturnUrl. That
 * path is kept in currentUrl, which is set in OnInitialized and refreshed on every LocationChanged
 * event until Dispose unsubscribes, so the component must be initialized before the handler can
 * run.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AlneRa.Blazor.Components.Layout
{
#pragma warning disable IDE0100
	using Microsoft.AspNetCore.Components.Routing;
#pragma warning restore IDE0100

	public class NavMenu : ComponentBase, IDisposable
    {
        private const string HomeIcon = Icons.Material.Filled.Home;
        private const string AddIcon = Icons.Material.Filled.Add;
        private const string ListIcon = Icons.Material.Filled.List;
        private const string LockIcon = Icons.Material.Filled.Lock;
        private const string PersonIcon = Icons.Material.Filled.Person;
        private const string LogoutIcon = Icons.Material.Filled.Logout;
        private const string PasswordIcon = Icons.Material.Filled.Password;

        /// <summary>
        /// Base-relative path of the current page, used only as the logout form's ReturnUrl value.
        /// </summary>
        private string? currentUrl;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudNavMenu>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(menu =>
            {
                // NavLinkMatch.All on the empty href makes Home active only on the root page,
                // while Prefix on the other links also keeps them active on sub-paths such as
                // counter/anything.
                AddNavLink(menu, 2, "", NavLinkMatch.All, HomeIcon, text => text.AddContent(0, "Home"));
                AddNavLink(menu, 3, "counter", NavLinkMatch.Prefix, AddIcon, text => text.AddContent(0, "Counter"));
                AddNavLink(menu, 4, "weather", NavLinkMatch.Prefix, ListIcon, text => text.AddContent(0, "Weather"));
                AddNavLink(menu, 5, "auth", NavLinkMatch.Prefix, LockIcon, text => text.AddContent(0, "Auth Required"));

                menu.OpenComponent<AuthorizeView>(6);
                // The fragment's context carries the AuthenticationState, whose user name becomes
                // the account link text.
                menu.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                {
                    AddNavLink(authorized, 8, "Account/Manage", NavLinkMatch.Prefix, PersonIcon, text => text.AddContent(0, context.User.Identity?.Name));

                    // The logout is a real form post rather than a link, so it carries the
                    // antiforgery token rendered by AntiforgeryToken inside the form.
                    authorized.OpenElement(9, "form");
                    authorized.AddAttribute(10, "action", "Account/Logout");
                    authorized.AddAttribute(11, "method", "post");
                    authorized.OpenComponent<AntiforgeryToken>(12);
                    authorized.CloseComponent();

                    // The hidden ReturnUrl field reads currentUrl at render time, which is why a
                    // location change has to trigger a re-render.
                    authorized.OpenElement(13, "input");
                    authorized.AddAttribute(14, "type", "hidden");
                    authorized.AddAttribute(15, "name", "ReturnUrl");
                    authorized.AddAttribute(16, "value", currentUrl);
                    authorized.CloseElement();

                    authorized.OpenElement(17, "button");
                    authorized.AddAttribute(18, "type", "submit");
                    authorized.AddAttribute(19, "class", "mud-nav-link mud-ripple");
                    authorized.OpenComponent<MudIcon>(20);
                    authorized.AddComponentParameter(21, "Icon", LogoutIcon);
                    authorized.AddComponentParameter(22, "Color", Color.Info);
                    authorized.AddComponentParameter(23, "Class", "mr-3");
                    authorized.CloseComponent();
                    authorized.AddMarkupContent(24, " Logout\r\n                ");
                    authorized.CloseElement();
                    authorized.CloseElement();
                }));
                menu.AddAttribute(25, "NotAuthorized", (RenderFragment<AuthenticationState>)(context => notAuthorized =>
                {
                    AddNavLink(notAuthorized, 26, "Account/Register", NavLinkMatch.Prefix, PersonIcon, text => text.AddContent(0, "Register"));
                    AddNavLink(notAuthorized, 27, "Account/Login", NavLinkMatch.Prefix, PasswordIcon, text => text.AddContent(0, "Login"));
                }));
                menu.CloseComponent();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Wraps one MudNavLink in its own region so its inner sequence numbers start again at 0
        /// and cannot clash with the caller's numbers; callers give each link a distinct outer
        /// sequence.
        /// </summary>
        private static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, NavLinkMatch match, string icon, RenderFragment content)
        {
            builder.OpenRegion(sequence);
            builder.OpenComponent<MudNavLink>(0);
            builder.AddComponentParameter(1, "Href", href);
            builder.AddComponentParameter(2, "Match", match);
            builder.AddComponentParameter(3, "Icon", icon);
            builder.AddAttribute(4, "ChildContent", content);
            builder.CloseComponent();
            builder.CloseRegion();
        }

        protected override void OnInitialized()
        {
            // ToBaseRelativePath strips the app's base URI, so the page at the base plus "weather"
            // yields "weather".
            currentUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            currentUrl = NavigationManager.ToBaseRelativePath(e.Location);
            // Re-renders so the hidden ReturnUrl field picks up the new path.
            StateHasChanged();
        }

        public void Dispose()
        {
            // Unsubscribing stops the navigation manager from keeping this component alive and
            // calling StateHasChanged on it after disposal.
            NavigationManager.LocationChanged -= OnLocationChanged;
        }
    }
}
