using Microsoft.EntityFrameworkCore;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.Blog;

/// <summary>
/// The search vector a blog post search matches against.
/// </summary>
public enum BlogPostSearchFilterType
{
    All,
    Title,
    Content,
    Tags
}

/// <summary>
/// Full-text search over the blog posts, a page at a time.
/// </summary>
public class BlogPostSearch
{
    private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

    public BlogPostSearch(IDbContextFactory<ApplicationDbContext> contextFactory)
    {
        _contextFactory = contextFactory;
    }

    public int PageSize { get; set; } = 10;

    public List<BlogPost> SearchResults { get; set; } = [];

    /// <summary>
    /// -1 until a search has run.
    /// </summary>
    public int TotalResults { get; set; } = -1;

    /// <summary>
    /// Loads the one-based page of the posts matching the terms, ordered by id, and counts all
    /// matches.
    /// </summary>
    public async Task Search(string terms, BlogPostSearchFilterType filter, int page = 1)
    {
        await using var context = await _contextFactory.CreateDbContextAsync();

        IQueryable<BlogPost> query = filter switch
        {
            BlogPostSearchFilterType.Title => context.BlogPosts.Where(p => p.TitleSearchVector.Matches(terms)),
            BlogPostSearchFilterType.Content => context.BlogPosts.Where(p => p.ContentSearchVector.Matches(terms)),
            BlogPostSearchFilterType.Tags => context.BlogPosts.Where(p => p.TagsSearchVector.Matches(terms)),
            _ => context.BlogPosts.Where(p => p.AllSearchVector.Matches(terms)),
        };

        TotalResults = await query.CountAsync();
        SearchResults = await query
            .OrderBy(p => p.Id)
            .Skip((page - 1) * PageSize)
            .Take(PageSize)
            .ToListAsync();
    }
}
