/*
 * Holds a grouping's id, identifier, category name, title and visibility as one row. Equality and
 * hashing use only Id, so two rows with the same id count as the same row in sets and lookups.
 */
namespace AlneRa.Blazor.AdminPages.Shared
{
    public class ArtifactGroupingRowElement
    {
        public required int Id { get; set; }
        public required string ArtifactGroupingIdentifier { get; set; }
        public required string CategoryName { get; set; }
        public required string Title { get; set; }
        public bool IsPublicallyVisible { get; set; } = false;

        public bool Equals(ArtifactGroupingRowElement? other)
        {
            // For a null other, Id is compared with a null int? and the result is false.
            return Id == other?.Id;
        }

        public override bool Equals(object? obj)
        {
            return Equals(obj as ArtifactGroupingRowElement);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Id);
        }
    }
}
