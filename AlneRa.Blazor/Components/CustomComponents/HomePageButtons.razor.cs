using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.CompilerServices;
using Microsoft.AspNetCore.Components.Rendering;
using MudBlazor;

namespace AlneRa.Blazor.Components.CustomComponents
{
    /// <summary>
    /// Three full-width filled navigation buttons in a centered grid. Each item spans all 12
    /// columns on extra-small screens, 3 of 12 on medium and 2 of 12 on large.
    /// </summary>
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
        /// Sequence numbers must stay fixed per call site and keep increasing through the method.
        /// Blazor's diff matches frames by these numbers, so renumbering or reusing one breaks
        /// updates.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenComponent<MudGrid>(0);
            // On medium screens, three items at 3 columns fill 9 of 12, and Justify.Center splits
            // the spare 3 around them.
            __builder.AddComponentParameter(1, "Justify", RuntimeHelpers.TypeCheck<Justify>(Justify.Center));
            // ChildContent is a RenderFragment delegate, so the nested items are built only when
            // the grid renders its content.
            __builder.AddAttribute(2, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder2) =>
            {
                __builder2.OpenComponent<MudItem>(3);
                __builder2.AddComponentParameter(4, "xs", RuntimeHelpers.TypeCheck<int>(12));
                __builder2.AddComponentParameter(5, "md", RuntimeHelpers.TypeCheck<int>(3));
                __builder2.AddComponentParameter(6, "lg", RuntimeHelpers.TypeCheck<int>(2));
                __builder2.AddAttribute(7, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<MudButton>(8);
                    __builder3.AddComponentParameter(9, "Href", "/search");
                    __builder3.AddComponentParameter(10, "Variant", RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
                    __builder3.AddComponentParameter(11, "Color", RuntimeHelpers.TypeCheck<Color>(Color.Primary));
                    __builder3.AddComponentParameter(12, "FullWidth", RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(13, "StartIcon", RuntimeHelpers.TypeCheck<string>(HomeIcon));
                    __builder3.AddAttribute(14, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(15, "Artifacts");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                // The whitespace between items is emitted as static markup and gets its own
                // sequence number like any other frame.
                __builder2.AddMarkupContent(16, "\r\n\r\n        ");
                __builder2.OpenComponent<MudItem>(17);
                __builder2.AddComponentParameter(18, "xs", RuntimeHelpers.TypeCheck<int>(12));
                __builder2.AddComponentParameter(19, "md", RuntimeHelpers.TypeCheck<int>(3));
                __builder2.AddComponentParameter(20, "lg", RuntimeHelpers.TypeCheck<int>(2));
                __builder2.AddAttribute(21, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<MudButton>(22);
                    __builder3.AddComponentParameter(23, "Href", "/featured");
                    __builder3.AddComponentParameter(24, "Variant", RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
                    __builder3.AddComponentParameter(25, "Color", RuntimeHelpers.TypeCheck<Color>(Color.Primary));
                    __builder3.AddComponentParameter(26, "FullWidth", RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(27, "StartIcon", RuntimeHelpers.TypeCheck<string>(StarIcon));
                    __builder3.AddAttribute(28, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(29, "Featured Artifacts");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
                __builder2.AddMarkupContent(30, "\r\n\r\n        ");
                __builder2.OpenComponent<MudItem>(31);
                __builder2.AddComponentParameter(32, "xs", RuntimeHelpers.TypeCheck<int>(12));
                __builder2.AddComponentParameter(33, "md", RuntimeHelpers.TypeCheck<int>(3));
                __builder2.AddComponentParameter(34, "lg", RuntimeHelpers.TypeCheck<int>(2));
                __builder2.AddAttribute(35, "ChildContent", (RenderFragment)((RenderTreeBuilder __builder3) =>
                {
                    __builder3.OpenComponent<MudButton>(36);
                    // The home page's latest posts; no page lists all posts.
                    __builder3.AddComponentParameter(37, "Href", "/#latest-blog-posts");
                    __builder3.AddComponentParameter(38, "Variant", RuntimeHelpers.TypeCheck<Variant>(Variant.Filled));
                    __builder3.AddComponentParameter(39, "Color", RuntimeHelpers.TypeCheck<Color>(Color.Primary));
                    __builder3.AddComponentParameter(40, "FullWidth", RuntimeHelpers.TypeCheck<bool>(true));
                    __builder3.AddComponentParameter(41, "StartIcon", RuntimeHelpers.TypeCheck<string>(BookIcon));
                    __builder3.AddAttribute(42, "ChildContent", (RenderFragment)((__builder4) =>
                    {
                        __builder4.AddContent(43, "Blog Posts");
                    }
                    ));
                    __builder3.CloseComponent();
                }
                ));
                __builder2.CloseComponent();
            }
            ));
            __builder.CloseComponent();
        }
    }
}
