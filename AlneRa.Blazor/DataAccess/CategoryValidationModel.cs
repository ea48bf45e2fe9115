/*
 * Carries the category creator's form data and converts it to and from ArchiveCategory.
 * ToArchiveCategory builds a new category, FromArchiveCategory fills a form from a stored one, and
 * UpdateArchiveCategory writes a form onto an existing category. Each conversion copies the two
 * field lists with ToList, so the form and the category never share a list object.
 */
using System.ComponentModel.DataAnnotations;

namespace AlneRa.DataAccess;

/// <summary>
/// The form data of CategoryCreatorDialog. FieldNames and FieldDescriptions are kept at
/// NumFields items by the dialog; a new model has one field.
/// </summary>
public class CategoryValidationModel
{
    [Required(ErrorMessage = "The category needs a name.")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// An empty separator fails Required, and StringLength(1) sets a maximum of one character, so
    /// "--" fails as well.
    /// </summary>
    [Required(ErrorMessage = "The identifier fields need a separator.")]
    [StringLength(1, ErrorMessage = "The separator is one character.")]
    public string FieldSeparator { get; set; } = "-";

    /// <summary>
    /// Starts at 1 to match the one-item defaults of FieldNames and FieldDescriptions below.
    /// </summary>
    public int NumFields { get; set; } = 1;

    public List<string> FieldNames { get; set; } = ["Field 1"];

    public List<string> FieldDescriptions { get; set; } = [""];

    public static ArchiveCategory ToArchiveCategory(CategoryValidationModel model)
    {
        return new ArchiveCategory
        {
            Name = model.Name,
            FieldSeparator = model.FieldSeparator,
            FieldNames = model.FieldNames.ToList(),
            FieldDescriptions = model.FieldDescriptions.ToList(),
        };
    }

    /// <summary>
    /// NumFields is taken from the count of field names only, so the form shows as many fields as
    /// the category has names.
    /// </summary>
    public static CategoryValidationModel FromArchiveCategory(ArchiveCategory category)
    {
        return new CategoryValidationModel
        {
            Name = category.Name,
            FieldSeparator = category.FieldSeparator,
            NumFields = category.FieldNames.Count,
            FieldNames = category.FieldNames.ToList(),
            FieldDescriptions = category.FieldDescriptions.ToList(),
        };
    }

    /// <summary>
    /// Copies the model's values onto the category.
    /// </summary>
    public static void UpdateArchiveCategory(CategoryValidationModel model, ArchiveCategory category)
    {
        category.Name = model.Name;
        category.FieldSeparator = model.FieldSeparator;
        category.FieldNames = model.FieldNames.ToList();
        category.FieldDescriptions = model.FieldDescriptions.ToList();
    }
}
