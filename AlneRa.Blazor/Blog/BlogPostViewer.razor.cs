/*
 * Serves /articles/{id}: it parses the id, loads the matching blog post from a new database
 * context along with its views, tags, main photo and artifact groupings (with their entries and
 * files), and redirects to the not-found page when the id is not an integer or no post matches. On
 * a match it creates or increments the post's view counter through that same context.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.EntityFrameworkCore;
using AlneRa.Blazor.CustomComponents;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.Blog;

[Microsoft.AspNetCore.Components.Route("/articles/{ArticleIdString}")]
public partial class BlogPostViewer : ComponentBase
{
    private const double GroupingViewerHeight = 280;

    private BlogPost? _article = null;
    
    [Parameter]
    public string? ArticleIdString { get; set; }
    [Inject]
    private IDbContextFactory<ApplicationDbContext> ContextFactory { get; set; } = null!;
    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;
    [Inject]
    private IArtifactGroupingProvider GroupingProvider { get; set; } = null!;
    
    private int _articleId { get; set; }

    override protected async Task OnParametersSetAsync()
    {
        // A null or non-numeric id, such as "abc", redirects before any database access.
        if (!int.TryParse(ArticleIdString, out var articleId))
        {
            NavigationManager.NavigateTo("/blog-not-found");
            return;
        }
        _articleId = articleId;
        
        // Each parameter change gets its own context, which is disposed when the method returns.
        await using var dbContext = await ContextFactory.CreateDbContextAsync();
        var article = await dbContext.BlogPosts
            .Include(a => a.Views)
            .Include(a => a.Tags)
            .Include(a => a.MainPhoto)
            .Include(a => a.ArtifactGroupings)
            .ThenInclude(g => g.ChildArtifactEntries)
            .ThenInclude(e => e.Files)
            .FirstOrDefaultAsync(a => a.Id == _articleId);
        
        if (article is null)
        {
            NavigationManager.NavigateTo("/blog-not-found");
        }
        else
        {
            _article = article;
            // A post with no counter gets a new one set to 1, which is added to the context so
            // saving inserts it. Otherwise the tracked counter is incremented in place, so 41
            // becomes 42.
            if (_article.Views is null)
            {
                var newViewsCount = new BlogPostViewCount()
                {
                    Post = _article, Views = 1,
                };
                dbContext.Add(newViewsCount);
                _article.Views = newViewsCount;
            }
            else
            {
                _article.Views.Views += 1;
            }
            // A page load runs this twice, prerendered and then interactive; only the interactive
            // run stores the view.
            if (RendererInfo.IsInteractive)
                await dbContext.SaveChangesAsync();
            StateHasChanged();
            await base.OnParametersSetAsync();
        }
    }
}
