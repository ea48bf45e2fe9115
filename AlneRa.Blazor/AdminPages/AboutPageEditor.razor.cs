/*
 * Admin editor that holds markdown text, starting as a placeholder. On save it renders the text to
 * HTML with Markdig, writes that HTML to the file path set in the application options, and then
 * shows a success snackbar.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using MudBlazor;
using Radzen.Blazor;
using AlneRa.Blazor.AdminPages.Shared;
using AlneRa.Blazor.Config;

namespace AlneRa.Blazor.AdminPages
{
    public partial class AboutPageEditor
    {
        [Inject]
        private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;
        [Inject]
        private ISnackbar Snackbar { get; set; } = null!;

        private string _markdown = "";

        protected override void OnInitialized()
        {
            _markdown = "Save me";
        }

        async Task SaveMarkdown(RadzenSplitButtonItem args)
        {
            // The page serves HTML, so the markdown is rendered once here, as the preview shows it.
            string html = Markdig.Markdown.ToHtml(_markdown);
            // The write replaces the whole file, and if it throws, the method stops before the
            // snackbar, so no success message appears.
            await File.WriteAllTextAsync(AppOptions.Value.AboutPageContentLocation, html);
            Snackbar.Add("Saved", Severity.Success);
        }
    }
}
