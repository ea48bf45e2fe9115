namespace AlneRa.DataAccess;

/// <summary>
/// How often a blog post has been shown.
/// </summary>
public class BlogPostViewCount
{
    public int Id { get; set; }

    public BlogPost Post { get; set; } = null!;

    public int Views { get; set; }
}
