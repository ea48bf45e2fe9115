namespace AlneRa.Blazor.Blog;

/// <summary>
/// One row of BlogPostTable: the post's id and the fields the grid shows.
/// </summary>
public class BlogPostRowElement
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public DateTime CreationTime { get; set; }
    public DateTime ModifiedTime { get; set; }
}
