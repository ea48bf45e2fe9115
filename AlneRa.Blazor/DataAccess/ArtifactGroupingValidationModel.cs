using System.ComponentModel.DataAnnotations;
using AlneRa.Blazor.AdminPages.Shared;

namespace AlneRa.DataAccess;

/// <summary>
/// The form data of an artifact grouping with its entries, as AddArchiveGroupingComponent edits
/// it. Validating all properties checks the title, category and type, that every identifier field
/// is filled in, and that there is at least one entry and every entry is valid.
/// </summary>
public class ArtifactGroupingValidationModel : IValidatableObject
{
    /// <summary>
    /// The stored grouping's id; 0 for a grouping not stored yet.
    /// </summary>
    public int Id { get; set; }

    [Required(ErrorMessage = "A category must be chosen.")]
    public ArchiveCategory Category { get; set; } = null!;

    public List<IdentifierFieldValidationModel> IdentifierFieldValues { get; set; } = [];

    [Required(ErrorMessage = "The grouping needs a title.")]
    public string Title { get; set; } = string.Empty;

    public string Description { get; set; } = string.Empty;

    [Required(ErrorMessage = "The grouping needs an artifact type.")]
    public string Type { get; set; } = string.Empty;

    public List<ArtifactEntryValidationModel> ArtifactEntries { get; set; } = [];

    public bool IsPublicallyVisible { get; set; }

    /// <summary>
    /// The identifier field values joined by the category's separator.
    /// </summary>
    public string ArtifactGroupingIdentifier =>
        string.Join(Category?.FieldSeparator ?? string.Empty, IdentifierFieldValues.Select(f => f.Value));

    public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
    {
        if (IdentifierFieldValues.Count == 0 || IdentifierFieldValues.Any(f => string.IsNullOrEmpty(f.Value)))
        {
            yield return new ValidationResult("All identifier fields must be filled in.", [nameof(IdentifierFieldValues)]);
        }

        if (ArtifactEntries.Count == 0)
        {
            yield return new ValidationResult("The grouping needs at least one archive item.", [nameof(ArtifactEntries)]);
        }

        for (int i = 0; i < ArtifactEntries.Count; i++)
        {
            var entryResults = new List<ValidationResult>();
            Validator.TryValidateObject(ArtifactEntries[i], new ValidationContext(ArtifactEntries[i]), entryResults, validateAllProperties: true);
            foreach (var result in entryResults)
            {
                yield return new ValidationResult($"Archive item {i + 1}: {result.ErrorMessage}", [nameof(ArtifactEntries)]);
            }
        }
    }

    public static ArtifactGroupingValidationModel ToValidationModel(ArtifactGrouping grouping)
    {
        return new ArtifactGroupingValidationModel
        {
            Id = grouping.Id,
            Category = grouping.Category,
            IdentifierFieldValues = grouping.IdentifierFields
                .Select(f => new IdentifierFieldValidationModel { Name = f.Name, Value = f.Value })
                .ToList(),
            Title = grouping.Title,
            Description = grouping.Description ?? string.Empty,
            Type = grouping.Type.Name,
            ArtifactEntries = grouping.ChildArtifactEntries.Select(ArtifactEntryValidationModel.ToValidationModel).ToList(),
            IsPublicallyVisible = grouping.IsPublicallyVisible,
        };
    }
}
