/*
 * Holds an optional name and value, both nullable strings.
 */
namespace AlneRa.Blazor.AdminPages.Shared
{
    public class IdentifierFieldValidationModel
    {
        public string? Name { get; set; }
        public string? Value { get; set; }
    }
}
