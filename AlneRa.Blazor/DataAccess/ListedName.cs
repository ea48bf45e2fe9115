namespace AlneRa.DataAccess;

/// <summary>
/// The name of a person associated with artifact entries.
/// </summary>
public class ListedName
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Chips show a listed name by its name.
    /// </summary>
    public override string ToString() => Name;
}
