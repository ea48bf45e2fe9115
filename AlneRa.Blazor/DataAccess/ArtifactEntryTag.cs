namespace AlneRa.DataAccess;

public class ArtifactEntryTag
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Chips show a tag by its name.
    /// </summary>
    public override string ToString() => Name;
}
