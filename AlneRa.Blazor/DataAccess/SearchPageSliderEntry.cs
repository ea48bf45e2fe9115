namespace AlneRa.DataAccess;

/// <summary>
/// A row of the search page shown before a search: the groupings with an entry carrying all of
/// its filter tags.
/// </summary>
public class SearchPageSliderEntry
{
    public int Id { get; set; }

    public string Title { get; set; } = string.Empty;

    public string? Description { get; set; }

    public List<ArtifactEntryTag> FilterTags { get; set; } = [];
}
