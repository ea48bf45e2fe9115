/*
 * A storage location's row: its id and free-text location.
 */
namespace AlneRa.DataAccess;

public class ArtifactStorageLocation
{
    public int Id { get; set; }

    public string Location { get; set; } = string.Empty;
}
