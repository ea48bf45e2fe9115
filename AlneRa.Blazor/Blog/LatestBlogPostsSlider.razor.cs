/*
 * Shows the ten most recently created blog posts as a horizontally scrolling row of cards inside a
 * titled paper panel. On initialization it creates a short-lived database context from the
 * injected factory, loads the posts with their main photo, newest first, and stores them. The
 * render tree then draws one fixed-width card per stored post.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.EntityFrameworkCore;
using MudBlazor;
using AlneRa.Blazor.Config;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.Blog;

public class LatestBlogPostsSlider : ComponentBase
{
    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = default!;

    /// <summary>
    /// Starts empty so that a render happening before the query finishes draws only the title and
    /// divider.
    /// </summary>
    private List<BlogPost> BlogPosts { get; set; } = new List<BlogPost>();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<MudPaper>(0);
        builder.AddComponentParameter(1, "Class", "pa-4 ma-2 rounded");
        builder.AddComponentParameter(2, "Elevation", 3);
        // Together with the stack's nowrap and each card's 300px minimum width, this keeps the
        // cards on one line and scrolls the panel sideways instead of wrapping or shrinking them.
        builder.AddComponentParameter(3, "Style", "overflow-x:auto");
        builder.AddAttribute(4, "ChildContent", (RenderFragment)(paper =>
        {
            paper.OpenComponent<MudText>(5);
            paper.AddComponentParameter(6, "Typo", Typo.h6);
            paper.AddAttribute(7, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(8, "Latest Blog Posts");
            }));
            paper.CloseComponent();
            paper.AddMarkupContent(9, "\r\n    ");
            paper.OpenComponent<MudDivider>(10);
            paper.CloseComponent();
            paper.AddMarkupContent(11, "\r\n    ");
            paper.OpenComponent<MudStack>(12);
            paper.AddComponentParameter(13, "Row", true);
            paper.AddComponentParameter(14, "Spacing", 4);
            paper.AddComponentParameter(15, "Style", "flex-wrap: nowrap;");
            paper.AddComponentParameter(16, "Class", "mt-4");
            paper.AddAttribute(17, "ChildContent", (RenderFragment)(stack =>
            {
                // Sequence numbers 18 to 22 repeat for every post and no key is set, so cards are
                // matched to posts by position between renders.
                foreach (var post in BlogPosts)
                {
                    stack.OpenElement(18, "div");
                    stack.AddAttribute(19, "style", "min-width: 300px;");
                    stack.OpenComponent<BlogPostCard>(20);
                    stack.AddComponentParameter(21, "Post", post);
                    stack.AddComponentParameter(22, "Height", 300);
                    stack.CloseComponent();
                    stack.CloseElement();
                }
            }));
            paper.CloseComponent();
        }));
        builder.CloseComponent();
    }

    protected override async Task OnInitializedAsync()
    {
        // The context is disposed when this method returns.
        await using var context = await ContextFactory.CreateDbContextAsync();
        
        // ToListAsync materializes the posts before disposal, and Include loads each post's photo
        // in the same query. Take runs after the ordering, so it keeps the ten newest, or fewer if
        // fewer exist.
        BlogPosts = await context.BlogPosts
            .Include(p => p.MainPhoto)
            .OrderByDescending(p => p.CreationTime)
            .Take(10)
            .ToListAsync();
    }
}
