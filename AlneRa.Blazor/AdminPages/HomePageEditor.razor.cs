using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using MudBlazor;
using Radzen.Blazor;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.Config;

namespace AlneRa.Blazor.AdminPages
{
    public partial class HomePageEditor
    {
        [Inject]
        private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;
        [Inject]
        private IMemoryCache Cache { get; set; } = null!;
        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        private string _markdown = "";
        private Theme _theme;

        protected override void OnInitialized()
        {
            // Set once, at first initialization; later parameter changes do not reassign it.
            _markdown = "Save me";
        }

        async Task SaveMarkdown(RadzenSplitButtonItem args)
        {
            // The page serves HTML, so the markdown is rendered once here, as the preview shows it.
            string html = Markdig.Markdown.ToHtml(_markdown);
            await File.WriteAllTextAsync(AppOptions.Value.HomepageContentLocation, html);
            // The home page reads this cache entry before the file, so it shows the new HTML at once.
            Cache.Set(AlneRaConstants.HomePageCacheKey, html);
            Snackbar.Add("Saved", Severity.Success);
        }

        void SetTheme(Theme theme)
        {
            _theme = theme;
        }
    }

    public enum Theme
    {
        Pastel,
        Dark,
        Medium,
        DarkV2,
        Forest,
        Neutral,
        AshGray,
        DarkGray
    }
}
