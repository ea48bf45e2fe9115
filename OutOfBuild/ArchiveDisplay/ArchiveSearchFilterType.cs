/*
 * Names the fields an archive search filter can match against, including All.
 */
namespace AlneRa.Blazor.ArchiveDisplay;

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
};
