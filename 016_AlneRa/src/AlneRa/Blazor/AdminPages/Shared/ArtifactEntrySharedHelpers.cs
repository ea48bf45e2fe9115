using Microsoft.AspNetCore.Components.Forms;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Primitives;
using Microsoft.JSInterop.Implementation;
using AlneRa.DataAccess;

namespace AlneRa.Blazor.AdminPages.Shared
{
    /// <summary>
    /// Each search opens its own ArchiveContext and returns at most ten values containing the
    /// query, compared after lower-casing both sides.
    /// </summary>
    public class ArtifactEntrySharedHelpers
    {
        // Search Methods =====
        public async Task<IEnumerable<string>> SearchDefects(string value, CancellationToken cancellationToken)
        {
            // A null or empty query returns an empty list without querying the database.
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = new ArchiveContext();
            var locations =
                connection
                    .Defects
                    .Select(x => x.Title)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10);
            // ToList runs the query before the context is disposed at method exit; returning the
            // deferred query would enumerate it on a disposed context.
            return locations.ToList();
        }

        public async Task<IEnumerable<string>> SearchStorageLocation(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = new ArchiveContext();
            var locations =
                connection
                    .StorageLocations
                    .Select(x => x.Title)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10);
            return locations.ToList();
        }

        public async Task<IEnumerable<string>> SearchTags(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = new ArchiveContext();
            var locations =
                connection
                    .Tags
                    .Select(x => x.Title)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10);
            return locations.ToList();
        }

        public async Task<IEnumerable<string>> SearchItemTypes(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = new ArchiveContext();
            var locations =
                connection
                    .ItemTypes
                    .Select(x => x.Title)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10);
            return locations.ToList();
        }

        public async Task<IEnumerable<string>> SearchListedNames(string value, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(value))
                return [];

            using var connection = new ArchiveContext();
            // Listed names are flattened from every storage unit, so the same name can appear
            // under several units.
            var locations =
                connection
                    .StorageUnits
                    .SelectMany(x => x.StoredItemNames)
                    .Where(p => p.ToLower()
                    .Contains(value.ToLower()))
                    .Take(10);
            // Distinct runs after the limit of ten, so duplicate names can leave fewer than ten
            // results.
            return locations.Distinct().ToList();
        }

        public async Task OnGroupingPublished(ArtifactGroupingValidationModel model)
        {
            using ArchiveContext connection = new();

            var items = new List<ArtifactEntry>();
            foreach (var item in model.ArtifactEntryValidationModels)
            {
                ArtifactEntry artifactEntry = new ArtifactEntry();

                try
                {
                    // First throws when no category has the model's CategoryId, and the catch
                    // below rethrows, so one missing category stops the whole loop.
                    var category = connection.ArchiveCategories.First(x => x.Id.Equals(model.CategoryId));
                    artifactEntry = ArtifactEntryValidationModel.ConvertToDataModel(category, model, item, connection);
                    items.Add(artifactEntry);
                    // The placement counter lives on the caller's model and advances once per
                    // converted entry, so after a failure it counts only the entries converted
                    // before it.
                    model.CurrentItemPlacement++;
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
        }
    }
}
