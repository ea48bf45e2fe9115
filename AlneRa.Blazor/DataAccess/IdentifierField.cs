namespace AlneRa.DataAccess;

/// <summary>
/// One filled-in field of a grouping's identifier, named after its category's field.
/// </summary>
public class IdentifierField
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;

    public string Value { get; set; } = string.Empty;
}
