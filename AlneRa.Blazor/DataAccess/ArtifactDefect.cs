/*
 * A named defect that artifact entries link to, many-to-many.
 */
namespace AlneRa.DataAccess;

public class ArtifactDefect
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
