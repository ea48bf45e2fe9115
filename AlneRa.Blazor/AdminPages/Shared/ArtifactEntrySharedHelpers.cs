/*
 * Backs the admin artifact-entry pages with two jobs: name lookups for search fields and storing a
 * published grouping. Each method creates its own context from the factory and shares nothing
 * else. OnGroupingPublished copies a validated model onto a tracked grouping. FindOrAdd reuses
 * lookup rows by name and SetItems brings each link collection in line with the model. After one
 * SaveChangesAsync, a separate bulk update writes the search vectors from text joined by JoinText.
 * The save must come first, because a new grouping has no Id to update until then.
 */
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop.Implementation;
using AlneRa.DataAccess;
using System.ComponentModel.DataAnnotations;
using System.Linq.Expressions;

namespace AlneRa.Blazor.AdminPages.Shared
{
    /// <summary>
    /// Each search opens its own context and returns at most ten values containing the
    /// query, compared after lower-casing both sides.
    /// </summary>
    public class ArtifactEntrySharedHelpers
    {
        /// <summary>
        /// A factory instead of one context lets every call open and dispose a short-lived context
        /// of its own.
        /// </summary>
        private readonly IDbContextFactory<ApplicationDbContext> _contextFactory;

        public ArtifactEntrySharedHelpers(IDbContextFactory<ApplicationDbContext> contextFactory)
        {
            _contextFactory = contextFactory;
        }

        // Search Methods =====
        public async Task<IEnumerable<string>> SearchDefects(string value, CancellationToken cancellationToken)
        {
            // Every string contains the empty string, so without this check an empty query would
            // match the first ten rows of any table.
            if (string.IsNullOrEmpty(value))
                return [];

            // ToList runs the query before the using disposes the context, so the caller gets a
            // finished list.
            using var connection = _contextFactory.CreateDbContext();
            return
                connection
                    .ArtifactDefects
                    .Select(x => x.Name)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10)
                    .ToList();
        }

        public async Task<IEnumerable<string>> SearchStorageLocation(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = _contextFactory.CreateDbContext();
            return
                connection
                    .ArtifactStorageLocations
                    .Select(x => x.Location)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10)
                    .ToList();
        }

        public async Task<IEnumerable<string>> SearchTags(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = _contextFactory.CreateDbContext();
            return
                connection
                    .ArtifactEntryTags
                    .Select(x => x.Name)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10)
                    .ToList();
        }

        public async Task<IEnumerable<string>> SearchItemTypes(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = _contextFactory.CreateDbContext();
            return
                connection
                    .ArtifactTypes
                    .Select(x => x.Name)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10)
                    .ToList();
        }

        /// <summary>
        /// With no ordering, which ten rows come back when more match is left to the database.
        /// </summary>
        public async Task<IEnumerable<string>> SearchListedNames(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = _contextFactory.CreateDbContext();
            // Each name is stored once and shared by the entries that list it.
            return
                connection
                    .ListedNames
                    .Select(x => x.Name)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10)
                    .ToList();
        }

        /// <summary>
        /// Returns whole entry rows rather than names, matched on ArtifactIdentifier.
        /// </summary>
        public async Task<IEnumerable<ArtifactEntry>> SearchRelatedArtifacts(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = _contextFactory.CreateDbContext();
            // Entries are found by the identifier that the related artifacts' chips show.
            return
                connection
                    .ArtifactEntries
                    .Where(p => p.ArtifactIdentifier.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10)
                    .ToList();
        }

        /// <summary>
        /// Stores a published grouping with its entries: a new grouping when the model has no id,
        /// otherwise the stored grouping with that id is updated. Types, storage locations, tags,
        /// listed names and defects are reused by name, related artifacts are linked by id. The
        /// search vectors the /search filters match are rebuilt afterwards. A model that does not
        /// validate is not stored, since the edit dialog's OK hands its model over unvalidated.
        /// </summary>
        public async Task OnGroupingPublished(ArtifactGroupingValidationModel model)
        {
            // validateAllProperties checks every attribute rule, not only Required; a failing
            // model returns quietly with nothing saved.
            if (!Validator.TryValidateObject(model, new ValidationContext(model), null, validateAllProperties: true))
                return;

            await using var connection = await _contextFactory.CreateDbContextAsync();

            ArtifactGrouping grouping;
            // An Id of 0 marks a grouping that has never been stored.
            if (model.Id != 0)
            {
                // Every collection the loop below edits is loaded so clearing, removing and
                // SetItems work on complete tracked lists. AsSplitQuery loads them in several
                // queries instead of one wide join. SingleAsync throws when no grouping has this
                // id.
                grouping = await connection.ArtifactGroupings
                    .Include(g => g.IdentifierFields)
                    .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Files)
                    .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Tags)
                    .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.ListedNames)
                    .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.Defects)
                    .Include(g => g.ChildArtifactEntries).ThenInclude(e => e.RelatedArtifacts)
                    .AsSplitQuery()
                    .SingleAsync(g => g.Id == model.Id);
            }
            else
            {
                grouping = new ArtifactGrouping();
                connection.ArtifactGroupings.Add(grouping);
            }

            grouping.Title = model.Title;
            grouping.Description = model.Description;
            grouping.IsPublicallyVisible = model.IsPublicallyVisible;
            grouping.ArtifactGroupingIdentifier = model.ArtifactGroupingIdentifier;
            // The category must already exist, or SingleAsync throws; its FieldSeparator builds
            // entry identifiers below.
            grouping.Category = await connection.ArchiveCategories.SingleAsync(c => c.Id == model.Category.Id);
            grouping.Type = await FindOrAdd(connection.ArtifactTypes, t => t.Name == model.Type, () => new ArtifactType { Name = model.Type });

            // Replaced fields and removed entries are orphans of the grouping and are deleted.
            grouping.IdentifierFields.Clear();
            // Missing names or values are stored as empty strings.
            grouping.IdentifierFields.AddRange(model.IdentifierFieldValues.Select(f => new IdentifierField { Name = f.Name ?? string.Empty, Value = f.Value ?? string.Empty }));

            // Ids of 0 belong to new items and can never match stored entries. With stored entries
            // 4 and 7 and model items 7 and 0, entry 4 is removed, 7 is updated and one entry is
            // added.
            var keptEntryIds = model.ArtifactEntries.Select(e => e.Id).Where(id => id != 0).ToList();
            grouping.ChildArtifactEntries.RemoveAll(e => !keptEntryIds.Contains(e.Id));

            foreach (var item in model.ArtifactEntries)
            {
                // New entries added earlier in this loop still have Id 0 before the save. Without
                // the item.Id check, a second new item would match and overwrite the first.
                var entry = grouping.ChildArtifactEntries.FirstOrDefault(e => item.Id != 0 && e.Id == item.Id);
                if (entry == null)
                {
                    entry = new ArtifactEntry();
                    grouping.ChildArtifactEntries.Add(entry);
                }

                entry.Title = item.Title;
                entry.ArtifactNumber = item.ArtifactNumber;
                // Grouping "AB12", separator "-" and number "3" give "AB12-3"; with no number the
                // entry takes "AB12" alone.
                entry.ArtifactIdentifier = string.IsNullOrEmpty(item.ArtifactNumber)
                    ? grouping.ArtifactGroupingIdentifier
                    : grouping.ArtifactGroupingIdentifier + grouping.Category.FieldSeparator + item.ArtifactNumber;
                entry.Description = item.Description;
                entry.Quantity = item.Quantity;
                entry.FileTextContent = item.FileTextContent;
                // ToList gives the entry its own list instead of the model's sequence.
                entry.AssociatedDates = item.AssociatedDates.ToList();
                entry.Type = await FindOrAdd(connection.ArtifactTypes, t => t.Name == item.Type, () => new ArtifactType { Name = item.Type });
                entry.StorageLocation = await FindOrAdd(connection.ArtifactStorageLocations, l => l.Location == item.StorageLocation, () => new ArtifactStorageLocation { Location = item.StorageLocation });

                var tags = new List<ArtifactEntryTag>();
                // Distinct keeps a repeated tag to one link. FindOrAdd checks added rows first, so
                // a tag created for an earlier entry in this save is reused rather than inserted
                // twice.
                foreach (var name in item.Tags.Distinct())
                    tags.Add(await FindOrAdd(connection.ArtifactEntryTags, t => t.Name == name, () => new ArtifactEntryTag { Name = name }));
                SetItems(entry.Tags, tags);

                var listedNames = new List<ListedName>();
                foreach (var name in item.ListedNames.Distinct())
                    listedNames.Add(await FindOrAdd(connection.ListedNames, n => n.Name == name, () => new ListedName { Name = name }));
                SetItems(entry.ListedNames, listedNames);

                var defects = new List<ArtifactDefect>();
                foreach (var name in item.Defects.Distinct())
                    defects.Add(await FindOrAdd(connection.ArtifactDefects, d => d.Name == name, () => new ArtifactDefect { Name = name }));
                SetItems(entry.Defects, defects);

                // The uploads are stored listings already; the entry takes them over.
                var fileIds = item.Files.Select(f => f.Id).ToList();
                // Files are fetched by id; ids with no stored row are left out of the entry.
                SetItems(entry.Files, await connection.ArtifactFilePaths.Where(f => fileIds.Contains(f.Id)).ToListAsync());

                var relatedIds = item.RelatedArtifacts.Select(a => a.Id).ToList();
                // Only stored entries can be linked; an id of 0 matches no row.
                SetItems(entry.RelatedArtifacts, await connection.ArtifactEntries.Where(a => relatedIds.Contains(a.Id)).ToListAsync());
            }

            // The save assigns the Id of a new grouping, which the update below filters on.
            await connection.SaveChangesAsync();

            // The vectors from the entries' related rows are built by the database from the texts
            // gathered here; the title and description vectors are generated columns.
            var entries = model.ArtifactEntries;
            // The texts come from the model, not the saved rows. JoinText drops blank parts.
            string tagsText = JoinText(entries.SelectMany(e => e.Tags));
            string defectsText = JoinText(entries.SelectMany(e => e.Defects));
            string listedNamesText = JoinText(entries.SelectMany(e => e.ListedNames));
            string filenamesText = JoinText(entries.SelectMany(e => e.Files).Select(f => f.OriginalName));
            string fileContentText = JoinText(entries.Select(e => e.FileTextContent));
            // The combined vector covers grouping and entry fields plus every text gathered above.
            string allText = JoinText(
                new[] { model.Title, model.Description, model.Type, model.ArtifactGroupingIdentifier }
                .Concat(entries.SelectMany(e => new[] { e.Title, e.Description, e.Type, e.StorageLocation }))
                .Concat(new[] { tagsText, defectsText, listedNamesText, filenamesText, fileContentText }));

            // ExecuteUpdateAsync runs as its own statement in the database and bypasses the change
            // tracker. It needs no second SaveChangesAsync, and if it fails, the grouping stays
            // saved with its earlier vectors.
            await connection.ArtifactGroupings
                .Where(g => g.Id == grouping.Id)
                .ExecuteUpdateAsync(setters => setters
                    .SetProperty(g => g.TagsSearchVector, g => EF.Functions.ToTsVector(ApplicationDbContext.SearchConfig, tagsText))
                    .SetProperty(g => g.DefectsSearchVector, g => EF.Functions.ToTsVector(ApplicationDbContext.SearchConfig, defectsText))
                    .SetProperty(g => g.ListedNamesSearchVector, g => EF.Functions.ToTsVector(ApplicationDbContext.SearchConfig, listedNamesText))
                    .SetProperty(g => g.FilenamesSearchVector, g => EF.Functions.ToTsVector(ApplicationDbContext.SearchConfig, filenamesText))
                    .SetProperty(g => g.FileContentSearchVector, g => EF.Functions.ToTsVector(ApplicationDbContext.SearchConfig, fileContentText))
                    .SetProperty(g => g.AllSearchVector, g => EF.Functions.ToTsVector(ApplicationDbContext.SearchConfig, allText)));
        }

        /// <summary>
        /// The row matching the predicate, among those this save has added or else the stored ones;
        /// a new row is added when there is none.
        /// </summary>
        private static async Task<T> FindOrAdd<T>(DbSet<T> set, Expression<Func<T, bool>> match, Func<T> create) where T : class
        {
            // Local holds rows added but not yet saved in this context, searched in memory with
            // the compiled predicate. Only when none matches is the database queried.
            var found = set.Local.FirstOrDefault(match.Compile()) ?? await set.FirstOrDefaultAsync(match);
            if (found == null)
            {
                found = create();
                // The new row is only marked for insert; it is written by the caller's next save.
                set.Add(found);
            }
            return found;
        }

        /// <summary>
        /// Makes the tracked collection hold exactly the given items, leaving the ones it keeps in
        /// place so no link row is deleted and added again.
        /// </summary>
        private static void SetItems<T>(List<T> current, List<T> items)
        {
            // Membership uses Equals. With current [A, B] and items [B, C], A is removed, C is
            // added and B stays untouched.
            current.RemoveAll(x => !items.Contains(x));
            // ToList materializes the items to add before AddRange changes the list being checked.
            current.AddRange(items.Where(x => !current.Contains(x)).ToList());
        }

        private static string JoinText(IEnumerable<string?> parts)
        {
            // Null, empty and whitespace-only parts are dropped: ["a", null, " ", "b"] becomes "a
            // b".
            return string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }
}
