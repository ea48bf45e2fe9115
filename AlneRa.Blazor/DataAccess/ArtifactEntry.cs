namespace AlneRa.DataAccess;

/// <summary>
/// One artifact of a grouping, with its files and descriptive data.
/// </summary>
public class ArtifactEntry
{
    public int Id { get; set; }

    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// The number typed for the entry; ArtifactIdentifier joins it to the grouping's identifier.
    /// </summary>
    public string? ArtifactNumber { get; set; }

    public string ArtifactIdentifier { get; set; } = string.Empty;

    public string? Description { get; set; }

    public int Quantity { get; set; }

    /// <summary>
    /// The transcription of the text on the artifact.
    /// </summary>
    public string? FileTextContent { get; set; }

    public ArtifactType Type { get; set; } = null!;

    public ArtifactStorageLocation StorageLocation { get; set; } = null!;

    /// <summary>
    /// The first file is the entry's main file.
    /// </summary>
    public List<FilePathListing> Files { get; set; } = [];

    public List<ArtifactEntryTag> Tags { get; set; } = [];

    public List<ListedName> ListedNames { get; set; } = [];

    public List<ArtifactDefect> Defects { get; set; } = [];

    public List<DateTime> AssociatedDates { get; set; } = [];

    /// <summary>
    /// The other entries this one is linked to (the entry card's Related Artifacts).
    /// </summary>
    public List<ArtifactEntry> RelatedArtifacts { get; set; } = [];
}
