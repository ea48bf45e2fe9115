/*
 * Renders a centered MudBlazor grid holding three full-width, filled, primary buttons that link to
 * the search page, the featured page and the home page's latest-posts anchor. BuildRenderTree
 * opens the MudGrid and passes its items as a ChildContent render fragment. Each MudItem in turn
 * passes its MudButton as a nested fragment, and each button's label is one more fragment. The
 * nested fragments run when the parent component renders its child content, not while this method
 * runs. Every Open call is paired with a Close call at the same nesting level.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AlneRa.Blazor.Components.CustomComponents
{
    public class HomePageButtons : ComponentBase
    {
        /// <summary>
        /// MudBlazor's icons (SVG path markup) passed to MudButton's StartIcon. The constants are
        /// built once and shared by every render.
        /// </summary>
        private const string HomeIcon = Icons.Material.Filled.Home;
        private const string StarIcon = Icons.Material.Filled.Star;
        private const string BookIcon = Icons.Material.Filled.Book;

        /// <summary>
        /// Sequence numbers are fixed literals that rise in source order across the nested lambdas
        /// and never repeat. Blazor's diff matches frames by them, so new frames need fresh numbers
        /// rather than renumbered old ones.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Justify", Justify.Center);
            // The cast to RenderFragment turns the lambda into the delegate type that MudGrid
            // reads as its child content, since AddAttribute otherwise sees only an object.
            builder.AddAttribute(2, "ChildContent", (RenderFragment)((RenderTreeBuilder grid) =>
            {
                grid.OpenComponent<MudItem>(3);
                // On MudBlazor's 12-column grid, xs 12 gives each button a full row on small
                // screens and md 3 puts all three in one row on medium screens. On large screens
                // lg 2 narrows them further, and Justify.Center keeps the group centered.
                grid.AddComponentParameter(4, "xs", 12);
                grid.AddComponentParameter(5, "md", 3);
                grid.AddComponentParameter(6, "lg", 2);
                grid.AddAttribute(7, "ChildContent", (RenderFragment)((RenderTreeBuilder item) =>
                {
                    item.OpenComponent<MudButton>(8);
                    // Setting Href makes MudButton render as a link that navigates, so no click
                    // handler is needed.
                    item.AddComponentParameter(9, "Href", "/search");
                    item.AddComponentParameter(10, "Variant", Variant.Filled);
                    item.AddComponentParameter(11, "Color", Color.Primary);
                    item.AddComponentParameter(12, "FullWidth", true);
                    item.AddComponentParameter(13, "StartIcon", HomeIcon);
                    item.AddAttribute(14, "ChildContent", (RenderFragment)((content) =>
                    {
                        content.AddContent(15, "Artifacts");
                    }
                    ));
                    item.CloseComponent();
                }
                ));
                grid.CloseComponent();
                // Puts literal whitespace text between the first and second grid items as part of
                // MudGrid's child content.
                grid.AddMarkupContent(16, "\r\n\r\n        ");
                grid.OpenComponent<MudItem>(17);
                grid.AddComponentParameter(18, "xs", 12);
                grid.AddComponentParameter(19, "md", 3);
                grid.AddComponentParameter(20, "lg", 2);
                grid.AddAttribute(21, "ChildContent", (RenderFragment)((RenderTreeBuilder item) =>
                {
                    item.OpenComponent<MudButton>(22);
                    item.AddComponentParameter(23, "Href", "/featured");
                    item.AddComponentParameter(24, "Variant", Variant.Filled);
                    item.AddComponentParameter(25, "Color", Color.Primary);
                    item.AddComponentParameter(26, "FullWidth", true);
                    item.AddComponentParameter(27, "StartIcon", StarIcon);
                    item.AddAttribute(28, "ChildContent", (RenderFragment)((content) =>
                    {
                        content.AddContent(29, "Featured Artifacts");
                    }
                    ));
                    item.CloseComponent();
                }
                ));
                grid.CloseComponent();
                grid.AddMarkupContent(30, "\r\n\r\n        ");
                grid.OpenComponent<MudItem>(31);
                grid.AddComponentParameter(32, "xs", 12);
                grid.AddComponentParameter(33, "md", 3);
                grid.AddComponentParameter(34, "lg", 2);
                grid.AddAttribute(35, "ChildContent", (RenderFragment)((RenderTreeBuilder item) =>
                {
                    item.OpenComponent<MudButton>(36);
                    // The home page's latest posts; no page lists all posts.
                    item.AddComponentParameter(37, "Href", "/#latest-blog-posts");
                    item.AddComponentParameter(38, "Variant", Variant.Filled);
                    item.AddComponentParameter(39, "Color", Color.Primary);
                    item.AddComponentParameter(40, "FullWidth", true);
                    item.AddComponentParameter(41, "StartIcon", BookIcon);
                    item.AddAttribute(42, "ChildContent", (RenderFragment)((content) =>
                    {
                        content.AddContent(43, "Blog Posts");
                    }
                    ));
                    item.CloseComponent();
                }
                ));
                grid.CloseComponent();
            }
            ));
            builder.CloseComponent();
        }
    }
}
