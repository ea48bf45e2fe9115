namespace AlneRa.DataAccess;

/// <summary>
/// How often a grouping's page has been shown.
/// </summary>
public class ArtifactGroupingViewCount
{
    public int Id { get; set; }

    public ArtifactGrouping Grouping { get; set; } = null!;

    public int Views { get; set; }
}
