namespace AlneRa.Blazor.Blog;

/// <summary>
/// One row of BlogPostTable: the post's id and the fields the grid shows. Equality and hashing use
/// Id alone, so a row made anew on a render matches the selected row of the same post.
/// </summary>
public class BlogPostRowElement
{
    public int Id { get; set; }
    public string Title { get; set; } = "";
    public DateTime CreationTime { get; set; }
    public DateTime ModifiedTime { get; set; }

    public bool Equals(BlogPostRowElement? other)
    {
        return Id == other?.Id;
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as BlogPostRowElement);
    }

    public override int GetHashCode()
    {
        return HashCode.Combine(Id);
    }
}
