/*
 * Shows the About page: on initialization it reads an HTML file whose path comes from
 * ApplicationOptions, then renders that text as raw markup under the page title.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using AlneRa.Blazor.Config;

namespace AlneRa.Blazor.Components.Pages
{
    [Route("/about")]
    public class About : ComponentBase
    {
        [Inject]
        private IOptions<ApplicationOptions> AppOptions { get; set; } = null!;
        /// <summary>
        /// Null until the read finishes; then the file's contents, or a message when the file
        /// cannot be read.
        /// </summary>
        private string? _htmlContent;

        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)((RenderTreeBuilder content) =>
            {
                content.AddContent(2, "About");
            }
            ));
            builder.CloseComponent();
            // The loading paragraph shows until the read finishes; an empty file renders nothing.
            if (_htmlContent is null)
            {
                builder.AddMarkupContent(3, "<p>Loading content...</p>");
            }
            else
            {
                // MarkupString makes Blazor insert the text as HTML instead of encoding it, so
                // tags in the file become elements.
                builder.AddContent(4, (MarkupString)_htmlContent);
            }
        }

        /// <summary>
        /// Any exception from opening or reading is swallowed, including a missing file, a bad or
        /// null path or a denied read. It is replaced by a fallback heading that points to the
        /// editor page.
        /// </summary>
        protected override async Task OnInitializedAsync()
        {
            try
            {

                using (StreamReader reader = new StreamReader(AppOptions.Value.AboutPageContentLocation))
                {
                    _htmlContent = await reader.ReadToEndAsync();
                }
            }
            catch (Exception)
            {
                _htmlContent = "<h1>HTML file not found for about page. Create one at /admin/aboutpageeditor</h1>";

            }
        }
    }
}
