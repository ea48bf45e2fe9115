/*
 * Gives the main layout its shared state: the subheader and buttons a page puts into LayoutStore,
 * the error and notifications to show, and the application settings. The theme is built once for
 * each layout instance.
 */
using System.Net;
using AlneRa.Blazor.Config;
using AlneRa.Blazor.Theme;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Options;
using MudBlazor;

namespace AlneRa.Blazor.Components.Layout;

public partial class MainLayout
{
    [Inject]
    private LayoutStore LayoutStore { get; set; } = null!;

    [Inject]
    private ErrorMessages ErrorMessages { get; set; } = null!;

    [Inject]
    private SignalRMessages SignalRMessages { get; set; } = null!;

    [Inject]
    private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;

    private readonly MudTheme _theme = AppThemeFactory.GetTheme();

    /// <summary>
    /// Null until a page sets a subheader through the shared LayoutStore.
    /// </summary>
    private RenderFragment? Subheader => LayoutStore.Subheader;

    /// <summary>
    /// Shown when the page sets no subheader: the site's title from the settings.
    /// </summary>
    private string DefaultSubheader => $"<h5>{WebUtility.HtmlEncode(AppOptions.Value.NavBarTitle)}</h5>";
}
