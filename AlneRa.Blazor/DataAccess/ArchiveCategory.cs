namespace AlneRa.DataAccess;

/// <summary>
/// A category of artifact groupings. Its field names give the format of the groupings'
/// identifiers, joined by the field separator.
/// </summary>
public class ArchiveCategory
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string FieldSeparator { get; set; } = "-";

    public List<string> FieldNames { get; set; } = [];

    public List<string> FieldDescriptions { get; set; } = [];
}
