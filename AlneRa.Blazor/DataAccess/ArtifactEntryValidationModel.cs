/*
 * Carries an artifact entry's data as plain form values, with names in place of related entities
 * and with messages for the required fields. ToValidationModel fills the model from a stored
 * entry, turning null text into empty strings and tags, names, defects, type and location into
 * their names.
 */
using System.ComponentModel.DataAnnotations;

namespace AlneRa.DataAccess;

/// <summary>
/// The form data of one artifact entry, as ArchiveEntryCreatorCard edits it.
/// </summary>
public class ArtifactEntryValidationModel
{
    /// <summary>
    /// The stored entry's id; 0 for an entry not stored yet.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// An empty or whitespace-only title fails, because Required rejects empty strings by default.
    /// </summary>
    [Required(ErrorMessage = "Every archive item needs a title.")]
    public string Title { get; set; } = string.Empty;

    public string ArtifactNumber { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    public int Quantity { get; set; }

    /// <summary>
    /// Holds the location's text rather than its id.
    /// </summary>
    [Required(ErrorMessage = "Every archive item needs a storage location.")]
    public string StorageLocation { get; set; } = string.Empty;

    [Required(ErrorMessage = "Every archive item needs an artifact type.")]
    public string Type { get; set; } = string.Empty;

    public List<string> Tags { get; set; } = [];

    public List<string> ListedNames { get; set; } = [];

    public List<DateTime> AssociatedDates { get; set; } = [];

    public List<string> Defects { get; set; } = [];

    public List<ArtifactEntry> RelatedArtifacts { get; set; } = [];

    public string FileTextContent { get; set; } = string.Empty;

    /// <summary>
    /// Stored listings; the first is the entry's main file.
    /// </summary>
    public List<FilePathListing> Files { get; set; } = [];

    public static ArtifactEntryValidationModel ToValidationModel(ArtifactEntry entry)
    {
        // StorageLocation and Type must be loaded on the entry, or reading them throws. Each list
        // is a new copy, so adding to or removing from the model's lists leaves the entry's lists
        // unchanged, although RelatedArtifacts and Files still hold the same objects as the entry.
        return new ArtifactEntryValidationModel
        {
            Id = entry.Id,
            Title = entry.Title,
            ArtifactNumber = entry.ArtifactNumber ?? string.Empty,
            Description = entry.Description ?? string.Empty,
            Quantity = entry.Quantity,
            StorageLocation = entry.StorageLocation.Location,
            Type = entry.Type.Name,
            Tags = entry.Tags.Select(t => t.Name).ToList(),
            ListedNames = entry.ListedNames.Select(n => n.Name).ToList(),
            AssociatedDates = entry.AssociatedDates.ToList(),
            Defects = entry.Defects.Select(d => d.Name).ToList(),
            RelatedArtifacts = entry.RelatedArtifacts.ToList(),
            FileTextContent = entry.FileTextContent ?? string.Empty,
            Files = entry.Files.ToList(),
        };
    }
}
