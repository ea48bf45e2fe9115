/*
 * Selects which search vector PerformSearchAsync matches against; All uses the combined vector.
 */
namespace AlneRa.Blazor.ArchiveSearch
{
    public enum ArchiveSearchFilterType
    {
        All,
        Tags,
        Defects,
        ListedNames,
        Title,
        Description,
        Filenames,
        ArtifactTranscriptions,
    }
}
