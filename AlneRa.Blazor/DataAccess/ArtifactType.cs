/*
 * An artifact type's row; its Name fills the grouping form's Type.
 */
namespace AlneRa.DataAccess;

public class ArtifactType
{
    public int Id { get; set; }

    public string Name { get; set; } = string.Empty;
}
