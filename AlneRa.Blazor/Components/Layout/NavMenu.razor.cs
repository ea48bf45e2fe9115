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

	/// <summary>
	/// Menu built directly with render-tree calls. It subscribes to LocationChanged in
	/// OnInitialized, so Dispose must run to unsubscribe.
	/// </summary>
	public class NavMenu : ComponentBase, IDisposable
    {
        private const string HomeIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M10 20v-6h4v6h5v-8h3L12 3 2 12h3v8z\"/>";
        private const string AddIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M19 13h-6v6h-2v-6H5v-2h6V5h2v6h6v2z\"/>";
        private const string ListIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M3 13h2v-2H3v2zm0 4h2v-2H3v2zm0-8h2V7H3v2zm4 4h14v-2H7v2zm0 4h14v-2H7v2zM7 7v2h14V7H7z\"/>";
        private const string LockIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M18 8h-1V6c0-2.76-2.24-5-5-5S7 3.24 7 6v2H6c-1.1 0-2 .9-2 2v10c0 1.1.9 2 2 2h12c1.1 0 2-.9 2-2V10c0-1.1-.9-2-2-2zm-6 9c-1.1 0-2-.9-2-2s.9-2 2-2 2 .9 2 2-.9 2-2 2zm3.1-9H8.9V6c0-1.71 1.39-3.1 3.1-3.1 1.71 0 3.1 1.39 3.1 3.1v2z\"/>";
        private const string PersonIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M12 12c2.21 0 4-1.79 4-4s-1.79-4-4-4-4 1.79-4 4 1.79 4 4 4zm0 2c-2.67 0-8 1.34-8 4v2h16v-2c0-2.66-5.33-4-8-4z\"/>";
        private const string LogoutIcon = "<path d=\"M0 0h24v24H0z\" fill=\"none\"/><path d=\"M17 7l-1.41 1.41L18.17 11H8v2h10.17l-2.58 2.58L17 17l5-5zM4 5h8V3H4c-1.1 0-2 .9-2 2v14c0 1.1.9 2 2 2h8v-2H4V5z\"/>";
        private const string PasswordIcon = "<g><path d=\"M0,0h24v24H0V0z\" fill=\"none\"/></g><g><g><path d=\"M2,17h20v2H2V17z M3.15,12.95L4,11.47l0.85,1.48l1.3-0.75L5.3,10.72H7v-1.5H5.3l0.85-1.47L4.85,7L4,8.47L3.15,7l-1.3,0.75 L2.7,9.22H1v1.5h1.7L1.85,12.2L3.15,12.95z M9.85,12.2l1.3,0.75L12,11.47l0.85,1.48l1.3-0.75l-0.85-1.48H15v-1.5h-1.7l0.85-1.47 L12.85,7L12,8.47L11.15,7l-1.3,0.75l0.85,1.47H9v1.5h1.7L9.85,12.2z M23,9.22h-1.7l0.85-1.47L20.85,7L20,8.47L19.15,7l-1.3,0.75 l0.85,1.47H17v1.5h1.7l-0.85,1.48l1.3,0.75L20,11.47l0.85,1.48l1.3-0.75l-0.85-1.48H23V9.22z\"/></g></g>";

        /// <summary>
        /// Base-relative path of the current page, posted as ReturnUrl by the logout form.
        /// </summary>
        private string? currentUrl;

        [Inject]
        private NavigationManager NavigationManager { get; set; } = null!;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudNavMenu>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(menu =>
            {
                // The empty href with NavLinkMatch.All highlights Home only on the root. Prefix on
                // an empty href would match every page.
                AddNavLink(menu, 2, "", NavLinkMatch.All, HomeIcon, text => text.AddContent(0, "Home"));
                AddNavLink(menu, 3, "counter", NavLinkMatch.Prefix, AddIcon, text => text.AddContent(0, "Counter"));
                AddNavLink(menu, 4, "weather", NavLinkMatch.Prefix, ListIcon, text => text.AddContent(0, "Weather"));
                AddNavLink(menu, 5, "auth", NavLinkMatch.Prefix, LockIcon, text => text.AddContent(0, "Auth Required"));

                menu.OpenComponent<AuthorizeView>(6);
                menu.AddAttribute(7, "Authorized", (RenderFragment<AuthenticationState>)(context => authorized =>
                {
                    // Identity.Name can be null. AddContent then renders no text, leaving only the
                    // icon.
                    AddNavLink(authorized, 8, "Account/Manage", NavLinkMatch.Prefix, PersonIcon, text => text.AddContent(0, context.User.Identity?.Name));

                    // Logout is a POST form rather than a link. The AntiforgeryToken component
                    // adds its token field inside this form.
                    authorized.OpenElement(9, "form");
                    authorized.AddAttribute(10, "action", "Account/Logout");
                    authorized.AddAttribute(11, "method", "post");
                    authorized.OpenComponent<AntiforgeryToken>(12);
                    authorized.CloseComponent();

                    authorized.OpenElement(13, "input");
                    authorized.AddAttribute(14, "type", "hidden");
                    authorized.AddAttribute(15, "name", "ReturnUrl");
                    // This is read each time the fragment renders, so it follows the value set by
                    // OnLocationChanged.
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
        /// The region gives the link its own sequence numbering from 0. Each call uses just one of
        /// the caller's sequence numbers, which must stay fixed per call site for diffing.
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
            // For a page at the base address plus "weather", this gives "weather".
            currentUrl = NavigationManager.ToBaseRelativePath(NavigationManager.Uri);
            NavigationManager.LocationChanged += OnLocationChanged;
        }

        private void OnLocationChanged(object? sender, Microsoft.AspNetCore.Components.Routing.LocationChangedEventArgs e)
        {
            currentUrl = NavigationManager.ToBaseRelativePath(e.Location);
            // Navigation events are not component UI events, so a re-render must be requested for
            // the new ReturnUrl to appear.
            StateHasChanged();
        }

        /// <summary>
        /// NavigationManager outlives this component. Without unsubscribing, the handler would keep
        /// calling StateHasChanged on a disposed component.
        /// </summary>
        public void Dispose()
        {
            NavigationManager.LocationChanged -= OnLocationChanged;
        }
    }
}
