using System.Linq.Expressions;
using AlneRa.Blazor.ArchiveSearch;
using Microsoft.EntityFrameworkCore;

namespace AlneRa.DataAccess;

/// <summary>
/// The full-text searches of ArtifactGroupingSearch: each filter matches the terms against its
/// search vector, as the /search page does.
/// </summary>
public static class ArtifactGroupingFilters
{
    /// <summary>
    /// One-based page of the matching groupings ordered by id, with their categories.
    /// </summary>
    public static IQueryable<ArtifactGrouping> Filter(this ApplicationDbContext context, ArchiveSearchFilterType filter, string terms, int page, int pageSize)
    {
        return context.ArtifactGroupings
            .Where(Matching(filter, terms))
            .Include(g => g.Category)
            .OrderBy(g => g.Id)
            .Skip((page - 1) * pageSize)
            .Take(pageSize);
    }

    /// <summary>
    /// A one-row query of the number of matching groupings.
    /// </summary>
    public static IQueryable<int> FilterCount(this ApplicationDbContext context, ArchiveSearchFilterType filter, string terms)
    {
        var predicate = Matching(filter, terms);
        return context.Database
            .SqlQuery<int>($"SELECT 1 AS \"Value\"")
            .Select(_ => context.ArtifactGroupings.Count(predicate));
    }

    private static Expression<Func<ArtifactGrouping, bool>> Matching(ArchiveSearchFilterType filter, string terms)
    {
        // Any value without its own case, including All, searches the combined vector.
        switch (filter)
        {
            case ArchiveSearchFilterType.Tags:
                return x => x.TagsSearchVector.Matches(terms);
            case ArchiveSearchFilterType.Title:
                return x => x.TitleSearchVector.Matches(terms);
            case ArchiveSearchFilterType.Description:
                return x => x.DescriptionSearchVector.Matches(terms);
            case ArchiveSearchFilterType.Defects:
                return x => x.DefectsSearchVector.Matches(terms);
            case ArchiveSearchFilterType.Filenames:
                return x => x.FilenamesSearchVector.Matches(terms);
            case ArchiveSearchFilterType.ArtifactTranscriptions:
                return x => x.FileContentSearchVector.Matches(terms);
            case ArchiveSearchFilterType.ListedNames:
                return x => x.ListedNamesSearchVector.Matches(terms);
            case ArchiveSearchFilterType.All:
            default:
                return x => x.AllSearchVector.Matches(terms);
        }
    }
}
